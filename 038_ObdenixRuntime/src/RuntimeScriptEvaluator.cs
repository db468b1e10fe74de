/*
 * Sets up the MoonSharp Lua environment that runtime scripts run in. Once per process, the static
 * constructor registers a fixed set of WPF and runtime types and installs conversion callbacks on
 * RuntimeApplication.Current. Each instance's InitializeInternal then publishes those types as
 * static globals, along with Screen, Screens, timers, Runtime and Brushes objects.
 * CreateEventHandlerDelegate wraps an event script in a Lua function, loads it under a name and
 * returns a delegate bound to a control. It may only be called after Initialize.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using Obdenix.Runtime.Controls;
using Obdenix.Runtime.Scripting;

namespace Obdenix.Runtime
{
	internal class RuntimeScriptEvaluator : ScriptEvaluator
	{
		/// <summary>
		/// Maps each exposed type to an optional global name. A null value means the type's own
		/// Name is used, and every entry here is null, so each type appears under its CLR name, for
		/// example Color or Visibility.
		/// </summary>
		private static readonly Dictionary<Type, string> _knownTypes;

		static RuntimeScriptEvaluator()
		{
			// Register Runtime public types.
			_knownTypes = new Dictionary<Type, string>
			{
				{typeof(NotifierOptions), null},
				{typeof(Animation), null},
				{typeof(EasingMode), null},
				{typeof(BackEaseFunction), null},
				{typeof(BounceEaseFunction), null},
				{typeof(CircleEaseFunction), null},
				{typeof(CubicEaseFunction), null},
				{typeof(ElasticEaseFunction), null},
				{typeof(ExponentialEaseFunction), null},
				{typeof(PowerEaseFunction), null},
				{typeof(QuadraticEaseFunction), null},
				{typeof(QuarticEaseFunction), null},
				{typeof(QuinticEaseFunction), null},
				{typeof(SineEaseFunction), null},
				{typeof(Color), null},
				{typeof(Colors), null},
				{typeof(Brush), null},
				{typeof(SolidColorBrush), null},
				{typeof(Thickness), null},
				{typeof(FontStyle), null},
				{typeof(FontFamily), null},
				{typeof(FontWeight), null},
				{typeof(FontWeights), null},
				{typeof(TextAlignment), null},
				{typeof(Visibility), null},
				{typeof(ControlTypes), null},
				{typeof(VKeys), null},
				{typeof(VKeyModifiers), null},
				{typeof(OpcUADataTypes), null}
			};

			// Registration runs once, because the static constructor runs once. InitializeInternal
			// relies on it when it creates static userdata for the same types.
			_knownTypes.ForEach(kvp => UserData.RegisterType(kvp.Key));

			// register extensions to the instance method calls
			UserData.RegisterExtensionType(
				typeof(ListElementBaseUserDataExtensions),
				InteropAccessMode.Default);

			// These callbacks are written to the shared RuntimeApplication.Current, so it must be
			// non-null the first time this type is used. Later evaluators keep the same callbacks.
			RuntimeApplication.Current.CreateLowercaseDispatchingUserDataDescriptorFunc =
				descriptor => new RuntimeLowercaseDispatchingUserDataDescriptor(descriptor);

			RuntimeApplication.Current.ToDynValueFunc =
				(element, listElementUserData) => DataDescriptorHelper.ToDynValue(element, listElementUserData);

			RuntimeApplication.Current.ToMemberDescriptorFunc =
				(element, name, isReadOnly) => DataDescriptorHelper.ToMemberDescriptor(element, name, isReadOnly);

			RuntimeApplication.Current.ToListUserDataFunc =
				DataDescriptorHelper.ToListUserData;

			RuntimeApplication.Current.ToListMemberDescriptorFunc =
				DataDescriptorHelper.ToListMemberDescriptor;
		}

		public RuntimeScriptEvaluator() : this(data: null, flows: null, screenView: null, screenViews: null,
			timers: null)
		{
		}

		public RuntimeScriptEvaluator(Data data) : this(data, flows: null, screenView: null, screenViews: null,
			timers: null)
		{
		}

		public RuntimeScriptEvaluator(Data data, FlowCollection flows) : this(data, flows, screenView: null,
			screenViews: null, timers: null)
		{
		}

		public RuntimeScriptEvaluator(Data data, FlowCollection flows, ScreenView screenView) : this(data, flows,
			screenView, screenViews: null, timers: null)
		{
		}

		public RuntimeScriptEvaluator(Data data, FlowCollection flows, List<ScreenView> screenViews,
			TimerCollection timers) : this(data, flows, screenView: null, screenViews, timers)
		{
		}

		/// <summary>
		/// Every shorter constructor delegates here. The screen, screen list and timers may each be
		/// null, and a null one just leaves out its global in InitializeInternal.
		/// </summary>
		public RuntimeScriptEvaluator(Data data, FlowCollection flows, ScreenView screenView,
			List<ScreenView> screenViews, TimerCollection timers) : base(data, flows)
		{
			ScreenView = screenView;
			ScreenViews = screenViews;
			Timers = timers;
		}


		protected ScreenView ScreenView { get; }

		protected List<ScreenView> ScreenViews { get; }

		protected TimerCollection Timers { get; }

		protected override void InitializeInternal()
		{
			base.InitializeInternal();

			_knownTypes.ForEach(kvp =>
				AddToGlobals(kvp.Value ?? kvp.Key.Name, UserData.CreateStatic(kvp.Key)));

			if (ScreenView != null)
			{
				// The single-screen global is built from the view root plus the index held in the
				// screen's context.
				AddToGlobals("Screen", new ScreenUserData(ScreenView.GetViewRoot(), ScreenView.Context.Index));
			}

			if (ScreenViews != null)
			{
				AddToGlobals("Screens", new ScreenListUserData(ScreenViews));
			}

			if (Timers != null)
			{
				AddToGlobals("timers", new TimerCollectionUserData(Timers));
			}

			AddToGlobals("Runtime",
				new RuntimeElementUserData(Data?.GetRuntimeElement() ?? new RuntimeElement()));
			AddToGlobals("Brushes", new BrushesUserData());
		}

		public virtual Delegate CreateEventHandlerDelegate(string funcName, string script, Type eventHandlerType,
			object control)
		{
			if (!Initialized)
			{
				throw new ScriptRuntimeException(
					"The evaluator is not initialized. Before calling method, the Initialize method must be called.");
			}

			// The script becomes the body of a Lua function taking sender, e and this, and a null
			// script gives an empty body. For example, print(e) becomes three lines: the function
			// header, print(e), then end.
			var func = "function(sender, e, this)\n" + (script ?? string.Empty) + "\nend";

			InterpreterManager.LoadFunction(funcName, func);

			return DelegateHelper.CreateEventHandlerDelegate(eventHandlerType, funcName, control);
		}
	}
}
