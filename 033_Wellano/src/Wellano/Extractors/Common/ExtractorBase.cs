using System;
using System.Threading;
using ERPConnect;
using Wellano.Extractors.Common;
using Wellano.Logging;

namespace Wellano.Extractors.Common
{
	/// <summary>
	/// Defines a base for all extractors having an <see cref="IExtractionDefinition"/> and a <see cref="IR3Connection"/>.
	/// </summary>
	internal abstract class ExtractorBase<T> : IExtractor where T : class, IExtractionDefinition
	{
		/// <summary>
		/// The source assigned to all log entries
		/// </summary>
		protected abstract string LogSource { get; }

		/// <summary>
		/// Contains the logger used during <see cref="Run(Action{IResultTable}, ILog, CancellationToken)"/>
		/// </summary>
		protected LogWithSource? RunLogger { get; private set; }

		/// <summary>
		/// Gets the SAP connection to work with
		/// </summary>
		protected IR3Connection Connection { get; }

		/// <summary>
		/// Gets the definition of this extractor
		/// </summary>
		protected T Definition { get; }

		/// <summary>
		/// Gets the factor by which "length" fields need to be multiplied to account for doubled string length in Unicode
		/// </summary>
		protected int LengthFactor
		{
			get
			{
				// For example, a 10-character field takes a length of 20 on a Unicode system and
				// 10 on a non-Unicode one.
				return this.Connection.IsUnicode ? 2 : 1;
			}
		}

		/// <summary>
		/// Initializes the instance
		/// </summary>
		/// <param name="connection">Gets the SAP connection to work with</param>
		/// <param name="definition">Gets the definition of this extractor</param>
		protected ExtractorBase(IR3Connection connection, T definition)
		{
			this.Connection = connection ?? throw new ArgumentNullException(nameof(connection));
			this.Definition = definition ?? throw new ArgumentNullException(nameof(definition));
		}

		/// <inheritdoc/>
		public void Run(Action<IResultTable> processResult, ILog logger)
			=> this.Run(processResult, logger, CancellationToken.None);

		/// <summary>
		/// Implementation of the extractor's work
		/// </summary>
		/// <param name="processResult">Call this for every result created. This action invokes the next processing step.</param>
		/// <param name="cancellationToken">Cancels the run. Triggers a OperationCanceledException which must not be catched.</param>
		protected abstract void Run(Action<IResultTable> processResult, CancellationToken cancellationToken);

		/// <inheritdoc/>
		public void Run(Action<IResultTable> processResult, ILog logger, CancellationToken cancellationToken)
		{
			// The token is checked before the logger is set, so a run cancelled up front does not
			// replace RunLogger.
			cancellationToken.ThrowIfCancellationRequested();
			// A null logger leaves RunLogger null, and every Log helper then does nothing.
			this.RunLogger = logger?.WithSource(this.LogSource);
			// RunLogger is not cleared after Run, so it stays set until Finish runs.
			this.Run(processResult, cancellationToken);
		}

		/// <summary>
		/// Implements anything that needs to happen after <see cref="Run(Action{IResultTable}, ILog, CancellationToken)"/>
		/// </summary>
		protected virtual void Finish(bool success)
		{ }

		/// <inheritdoc/>
		public void Finish(bool success, ILog logger)
		{
			// Finish sets its own logger, because it can be called with a different logger than
			// Run was.
			this.RunLogger = logger?.WithSource(this.LogSource);
			try
			{
				this.Finish(success);
			}
			finally
			{
				// The logger is cleared even if the override throws, so no logging happens after
				// Finish.
				this.RunLogger = null;
			}
		}

		/// <summary>
		/// Logs a message with the given level
		/// </summary>
		protected void Log(LogLevel level, FormattableString message) => this.RunLogger?.Log(level, message);

		/// <summary>
		/// Logs a message with the given level
		/// </summary>
		protected void Log(LogLevel level, string message) => this.RunLogger?.Log(level, $"{message}");

		/// <summary>
		/// Logs a message with level <see cref="LogLevel.Info"/>
		/// </summary>
		protected void LogInfo(FormattableString message) => this.Log(LogLevel.Info, message);

		/// <summary>
		/// Logs a message with level <see cref="LogLevel.Debug"/>
		/// </summary>
		protected virtual void LogDebug(FormattableString message) => this.Log(LogLevel.Debug, message);

		/// <summary>
		/// Logs a message with level <see cref="LogLevel.Error"/>
		/// </summary>
		protected void LogError(FormattableString message) => this.Log(LogLevel.Error, message);

		/// <summary>
		/// Logs a message with level <see cref="LogLevel.Error"/>
		/// </summary>
		protected void LogError(string message, Exception exception) => this.RunLogger?.Err($"{message}", exception);

		/// <summary>
		/// Logs a message with level <see cref="LogLevel.Warning"/>
		/// </summary>
		protected void LogWarning(FormattableString message) => this.Log(LogLevel.Warning, message);
	}
}
