/*
 * Wraps a scheduler control for MoonSharp scripts so they can read and set its view type, read its
 * display date, navigate to a date and refresh appointments. Every member touches the control only
 * inside DispatcherHelper.Run and falls back to a default or does nothing when no control is
 * wrapped.
 */
using System;
using System.Globalization;
using MoonSharp.Interpreter.Interop;
using Obdenix.Common.Logging;
using Obdenix.Runtime.Controls;

namespace Obdenix.Runtime.Scripting.Descriptors
{
    internal class SchedulerUserData : ComplexControlUserData<ObdenixSfScheduler>
    {
        public SchedulerUserData(ObdenixSfScheduler value) : base(value)
        {
        }

        [MoonSharpVisible(true)]
        public string ViewType
        {
            // With no wrapped control, or a null view type, the getter reports "Month".
            get => DispatcherHelper.Run(() => Value?.ViewType) ?? "Month";
            set => DispatcherHelper.Run(() => 
            { 
                if (Value != null) 
                    Value.ViewType = value; 
            });
        }

        [MoonSharpVisible(true)]
        public string SelectedDate
        {
            get
            {
                var result = DispatcherHelper.Run(() => 
                    Value?.GetDisplayDate().ToString("yyyy-MM-dd"));
                // Dates are always yyyy-MM-dd; without a control the local current date is
                // returned in the same form.
                return result ?? DateTime.Now.ToString("yyyy-MM-dd");
            }
        }

        [MoonSharpVisible(true)]
        public void Refresh()
        {
            DispatcherHelper.Run(() =>
            {
                Value?.RefreshAppointments();
            });
        }

        [MoonSharpVisible(true)]
        public void NavigateToDate(string date)
        {
            DispatcherHelper.Run(() =>
            {
                // Parsing uses the invariant culture, so a yyyy-MM-dd string as returned by
                // SelectedDate is accepted; an unparsable string is ignored without an error.
                if (Value != null && DateTime.TryParse(date, CultureInfo.InvariantCulture, DateTimeStyles.None, out var parsed))
                {
                    Value.SetDisplayDate(parsed);
                }
            });
        }

        [MoonSharpVisible(true)]
        public void SetViewType(string viewType)
        {
            DispatcherHelper.Run(() =>
            {
                if (Value != null)
                {
                    Value.ViewType = viewType;
                }
            });
        }
    }
}
