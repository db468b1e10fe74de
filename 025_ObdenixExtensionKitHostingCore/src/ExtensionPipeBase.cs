namespace Obdenix.ExtensionKit.Hosting.Core;

using System.Diagnostics.CodeAnalysis;
using System.IO.Pipes;
using System.Runtime.Versioning;

/// <summary>
/// Represents the base class for an extension pipe.
/// </summary>
[SupportedOSPlatform("windows")]
public abstract class ExtensionPipeBase<T> : IDisposable where T : PipeStream
{
    #region Fields

    private readonly Dictionary<ulong, TaskCompletionSource<ResponseMessage>> _responseTasks = new();
    private ulong _nextMessageID;

    #endregion

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="ExtensionPipeBase" /> class with an underlying <see cref="PipeStream" /> object and a logging object.
    /// </summary>
    /// <param name="log">The object that is responsible for logging.</param>
    /// <param name="pipeName">The name of the pipe.</param>
    public ExtensionPipeBase([DisallowNull] ILoggingService log, string pipeName)
    {
        this.Log = log;
        this.PipeName = pipeName;
        this.MessageSerialization = new MessagePackSerializer();

        // Register handlers.
        this.MessageReceived += this.OnMessageReceived;
    }

    #endregion

    #region Events

    /// <summary>
    /// Occurs when the pipe received a new message from the opponent.
    /// </summary>
    public event EventHandler<PipeMessageEventArgs>? MessageReceived;

    /// <summary>
    /// Occurs when the pipe was closed.
    /// </summary>
    public event EventHandler<EventArgs>? Closed;

    /// <summary>
    /// Occurs when reading messages from the pipe has failed.
    /// </summary>
    public event EventHandler<PipeErrorEventArgs>? ReaderFailed;

    #endregion

    #region Properties

    /// <summary>
    /// Gets the log service for pipe messages.
    /// </summary>
    [DisallowNull]
    protected ILoggingService Log
    {
        get;
    }

    /// <summary>
    /// Gets the pipe name.
    /// </summary>
    [DisallowNull]
    protected string PipeName
    {
        get;
        set;
    }

    /// <summary>
    /// Gets or sets the pipe stream, can be null, if not connected.
    /// </summary>
    [AllowNull]
    protected T PipeStream
    {
        get;
        set;
    }

    /// <summary>
    /// Gets a value indicating if the pip is connected.
    /// </summary>
    public bool IsConnected
    {
        get { return this.PipeStream?.IsConnected ?? false; }
    }

    /// <summary>
    /// Gives the pipe a chance to serialize and deserialize our message objects.
    /// </summary>
    [DisallowNull]
    protected MessageSerializer MessageSerialization
    {
        get;
        set;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Releases all resources used by the current pipe instance.
    /// </summary>
    /// <remarks>Call <b>Close</b> when you are finished using the <see cref="ExtensionPipe" />. The<b>Close</b> method leaves the <see cref="ExtensionPipe" /> in an unusable state. After calling<b>Close</b>, you must release all references to the <see cref="ExtensionPipe" /> so the garbage collector can reclaim the memory that the <see cref="ExtensionPipe" /> was occupying.</remarks>
    public void Dispose()
    {
        this.Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Releases the unmanaged resources used by the <see cref="ExtensionPipe" /> and optionally releases the managed resources.
    /// </summary>
    /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            this.PipeStream?.Dispose();
            this.PipeStream = null;
        }
    }

    ~ExtensionPipeBase()
    {
        this.Dispose(false);
    }

    /// <summary>
    /// Closes the current pipe object and releases all resources used by the current pipe.
    /// </summary>
    /// <remarks>Call <b>Close</b> when you are finished using the <see cref="ExtensionPipe" />. The<b>Close</b> method leaves the <see cref="ExtensionPipe" /> in an unusable state. After calling<b>Close</b>, you must release all references to the <see cref="ExtensionPipe" /> so the garbage collector can reclaim the memory that the <see cref="ExtensionPipe" /> was occupying.</remarks>
    public void Close()
    {
        try
        {
            // Waiting for the drain is a Windows pipe call only.
            if (OperatingSystem.IsWindows())
                this.PipeStream?.WaitForPipeDrain();
        }
        finally
        {
            this.Dispose();
        }
    }

    /// <summary>
    /// Sends a log item message to the opponent pipe.
    /// </summary>
    /// <param name="level">The log message level.</param>
    /// <param name="text">The log message text.</param>
    /// <param name="timeoutInMilliseconds">Optional timeout in milliseconds. A value of 0 or less indiactes no timeout. Default value is 30 seconds.</param>
    /// <returns>An awaitable task.</returns>
    public Task SendLogItemAsync([DisallowNull] ExtensionLogLevel level, string text, int timeoutInMilliseconds = 30 * 1000)
    {
        return this.SendMessageAsync(new LogMessage(level, text), timeoutInMilliseconds);
    }

    /// <summary>
    /// Sends an error message to the opponent pipe.
    /// </summary>
    /// <param name="error">The error.</param>
    /// <param name="timeoutInMilliseconds">Optional timeout in milliseconds. A value of 0 or less indiactes no timeout. Default value is 30 seconds.</param>
    /// <returns>An awaitable task.</returns>
    /// <remarks>If timeout is set and the error message cannot be sent within the given time limit the method fails with a <see cref="TimeoutException" />.</remarks>
    public Task<bool> SendErrorAsync([DisallowNull] Exception error, int timeoutInMilliseconds = 30 * 1000)
    {
        return this.SendMessageAsync(new ErrorMessage(error), timeoutInMilliseconds);
    }

    /// <summary>
    /// Sends a command message to the opponent pipe.
    /// </summary>
    /// <param name="id">The ID of the command.</param>
    /// <param name="timeoutInMilliseconds">Optional timeout in milliseconds. A value of 0 or less indiactes no timeout. Default value is 30 seconds.</param>
    /// <returns>An awaitable task.</returns>
    /// <remarks>If timeout is set and the command message cannot be sent within the given time limit the method fails with a <see cref="TimeoutException" />.</remarks>
    public Task<bool> SendCommandAsync(uint id, int timeoutInMilliseconds = 30 * 1000)
    {
        return this.SendCommandAsync(id, null, timeoutInMilliseconds);
    }

    /// <summary>
    /// Sends a command message to the opponent pipe.
    /// </summary>
    /// <param name="id">The ID of the command.</param>
    /// <param name="data">Optional data to send. It should be null, a string or a object that can be serialized.</param>
    /// <param name="timeoutInMilliseconds">Optional timeout in milliseconds. A value of 0 or less indiactes no timeout. Default value is 30 seconds.</param>
    /// <returns>An awaitable task.</returns>
    /// <remarks>If timeout is set and the command message cannot be sent within the given time limit the method fails with a <see cref="TimeoutException" />.</remarks>
    public Task<bool> SendCommandAsync(uint id, string? data, int timeoutInMilliseconds = 30 * 1000)
    {
        return this.SendMessageAsync(new CommandMessage(id, data), timeoutInMilliseconds);
    }

    /// <summary>
    /// Sends a pipe message to the opponent pipe.
    /// </summary>    
    /// <param name="message">The message.</param>
    /// <param name="timeoutInMilliseconds">Optional timeout in milliseconds. A value of 0 or less indicates no timeout. Default value is 30 seconds.</param>
    /// <returns>True if the message was sent or false if the timeout was reached (if the timeout time value is greater than 0).</returns>
    /// <exception cref="InvalidOperationException">The message could caused an internal error.</exception>
    protected async Task<bool> SendMessageAsync([DisallowNull] PipeMessage message, int timeoutInMilliseconds = 30 * 1000)
    {
        try
        {
            var tcs = new TaskCompletionSource();
            using var cts = new CancellationTokenSource();

            // Register cancellation handler if cancellation token is valid, so the task can be canceled from the outside.
            _ = cts.Token.Register(() =>
            {
                _ = tcs.TrySetCanceled();
            });

            // Cancel the source after the timeout time span is reached.  
            if (timeoutInMilliseconds > 0)
                cts.CancelAfter(timeoutInMilliseconds);

            // Send the request to the pipe opponent.           
            await this.SendMessageAsync(message, cts.Token).ContinueWith(t =>
            {
                if (t.IsFaulted)
                    _ = tcs.TrySetException(t.Exception);
                else if (t.IsCompleted)
                    _ = tcs.TrySetResult();
            }, cts.Token, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default)
            .ConfigureAwait(false);

            // Wait for the task results.   
            await tcs.Task.ConfigureAwait(false);

            return true;
        }
        catch (TaskCanceledException)
        {
            return false;
        }
    }

    /// <summary>
    /// Sends a response message to the opponent pipe.
    /// </summary>
    /// <typeparam name="TResponseMessage">The type of the response.</typeparam>
    /// <param name="message">The response message.</param>
    /// <param name="timeoutInMilliseconds">Optional timeout in milliseconds. A value of 0 or less indiactes no timeout. Default value is 30 seconds.</param>
    /// <returns>An awaitable task that represents the execution of the command.</returns>
    /// <exception cref="InvalidOperationException">The previous execution has not yet finished.</exception>
    protected async Task<TValue> SendRequestAndWaitForResponseAsync<TResponseMessage, TValue>(RequestMessage message, int timeoutInMilliseconds = 30 * 1000) where TResponseMessage : ResultResponseMessage<TValue>
    {
        var responseMessage = await this.SendRequestAndWaitForResponseAsync<TResponseMessage>(message, timeoutInMilliseconds).ConfigureAwait(false);
        if (responseMessage != null && responseMessage.Result != null)
        {
            responseMessage.Result.ThrowIfFailed();
            return responseMessage.Result.Value;
        }
        return default;
    }

    /// <summary>
    /// Sends a response message to the opponent pipe.
    /// </summary>
    /// <typeparam name="TResponseMessage">The type of the response.</typeparam>
    /// <param name="message">The response message.</param>
    /// <param name="timeoutInMilliseconds">Optional timeout in milliseconds. A value of 0 or less indiactes no timeout. Default value is 30 seconds.</param>
    /// <returns>An awaitable task that represents the execution of the command.</returns>
    /// <exception cref="InvalidOperationException">The previous execution has not yet finished.</exception>
    protected async Task<TValue?> SendRequestAndWaitForNullableResponseAsync<TResponseMessage, TValue>(RequestMessage message, int timeoutInMilliseconds = 30 * 1000) where TResponseMessage : ResultResponseMessage<TValue> where TValue : struct
    {
        var responseMessage = await this.SendRequestAndWaitForResponseAsync<TResponseMessage>(message, timeoutInMilliseconds).ConfigureAwait(false);
        if (responseMessage != null && responseMessage.Result != null)
        {
            responseMessage.Result.ThrowIfFailed();
            return responseMessage.Result.Value;
        }
        return null;
    }

    /// <summary>
    /// Sends a response message to the opponent pipe.
    /// </summary>
    /// <typeparam name="TResponseMessage">The type of the response.</typeparam>
    /// <param name="message">The response message.</param>
    /// <param name="timeoutInMilliseconds">Optional timeout in milliseconds. A value of 0 or less indiactes no timeout. Default value is 30 seconds.</param>
    /// <returns>An awaitable task that represents the execution of the command.</returns>
    /// <exception cref="InvalidOperationException">The previous execution has not yet finished.</exception>
    protected async Task<TResponseMessage> SendRequestAndWaitForResponseAsync<TResponseMessage>(RequestMessage requestMessage, int timeoutInMilliseconds = 30 * 1000) where TResponseMessage : ResponseMessage
    {
        try
        {
            // Create a task completion source for the caller.
            var tcs = new TaskCompletionSource<ResponseMessage>();
            using var cts = new CancellationTokenSource();

            // Keep the task completion source account to check for responses from the pipe and fulfill the caller task.   
            if (requestMessage.ID <= 0)
                requestMessage.ID = this.CreateNextMessageID();
            this._responseTasks[requestMessage.ID] = tcs;

            // Register cancellation handler if cancellation token is valid, so the task can be canceled from the outside.
            _ = cts.Token.Register(() =>
            {
                _ = tcs.TrySetCanceled();
            });

            // Cancel the source after the timeout time span is reached.  
            if (timeoutInMilliseconds > 0)
                cts.CancelAfter(timeoutInMilliseconds);

            // Send the request to the pipe opponent.           
            await this.SendMessageAsync(requestMessage, cts.Token).ContinueWith(t =>
            {
                if (t.IsFaulted)
                    tcs.SetException(t.Exception);
            }, cts.Token, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default)
            .ConfigureAwait(false);

            // Wait for the task results.   
            var responseMessage = await tcs.Task.ConfigureAwait(false);
            if (responseMessage == null)
                throw new InvalidOperationException("Response message is invalid.");
            if (responseMessage is not TResponseMessage)
                throw new InvalidOperationException($"Response message of type {responseMessage.GetType().Name} is invalid, expected type {typeof(TResponseMessage).Name}.");
            return (TResponseMessage)responseMessage;
        }
        catch (TaskCanceledException)
        {
            return null;
        }
        finally
        {
            // Cleanup.
            _ = this._responseTasks.Remove(requestMessage.ID);
        }
    }

    /// <summary>
    /// Sends a response message to the opponent pipe.
    /// </summary>    
    /// <param name="message">The response message.</param>
    /// <param name="timeoutInMilliseconds">Optional timeout in milliseconds. A value of 0 or less indiactes no timeout. Default value is 30 seconds.</param>
    /// <returns>An awaitable task that represents the execution of the command.</returns>
    /// <exception cref="InvalidOperationException">The previous execution has not yet finished.</exception>
    public async Task<bool> SendResponseAsync(ResponseMessage responseMessage, int timeoutInMilliseconds = 30 * 1000)
    {
        try
        {
            // Create a task completion source for the caller.
            var tcs = new TaskCompletionSource();
            using var cts = new CancellationTokenSource();

            // Register cancellation handler if cancellation token is valid, so the task can be canceled from the outside.
            _ = cts.Token.Register(() =>
            {
                _ = tcs.TrySetCanceled();
            });

            // Cancel the source after the timeout time span is reached.  
            if (timeoutInMilliseconds > 0)
                cts.CancelAfter(timeoutInMilliseconds);

            // Send the request to the pipe opponent.           
            await this.SendMessageAsync(responseMessage, cts.Token).ContinueWith(t =>
            {
                if (t.IsFaulted)
                    _ = tcs.TrySetException(t.Exception);
                else if (t.IsCompleted)
                    _ = tcs.TrySetResult();
            }, cts.Token, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default)
            .ConfigureAwait(false);

            // Wait for the task results.   
            await tcs.Task.ConfigureAwait(false);

            // Result.
            return true;
        }
        catch (TaskCanceledException)
        {
            return false;
        }
    }

    #endregion

    #region Private Methods 

    /// <summary>
    /// Sends a pipe message to the opponent.
    /// </summary>    
    /// <param name="message">The message.</param>
    /// <param name="cancellationToken">Optional cancellation token.</param>
    private Task SendMessageAsync(PipeMessage message, CancellationToken cancellationToken = default)
    {
        if (cancellationToken.IsCancellationRequested)
            return Task.FromCanceled(cancellationToken);

        // Log.
        this.WriteMessageToLog(message);

        // Serialize.
        var data = this.Serialize(message);

        // Send data.
        return this.SendBytesAsync(data, cancellationToken);
    }

    /// <summary>
    /// Sends a raw data frame to the opponent.
    /// The raw data frame consists of its size as a 32 bit integer and the raw data bytes itself.
    /// </summary>    
    /// <param name="bytes">The data frame to send.</param>
    /// <param name="cancellationToken">Optional cancellation token.</param>
    /// <returns>An awaitable task that indicates if the opponents message handler has been triggered.</returns>
    private Task SendBytesAsync(byte[] bytes, CancellationToken cancellationToken = default)
    {
        if (cancellationToken.IsCancellationRequested)
            return Task.FromCanceled(cancellationToken);

        // Prepare data packet frame.
        byte[] data = [.. BitConverter.GetBytes(bytes.Length), .. bytes];

        // Send data packet.
        return !this.PipeStream.IsConnected
                ? throw new InvalidOperationException("Pipe is not connected.")
                : this.PipeStream?.WriteAsync(data, 0, data.Length, cancellationToken);
    }

    /// <summary>
    /// Creates the next message ID.
    /// </summary>
    /// <returns>The next message ID.</returns>
    private ulong CreateNextMessageID()
    {
        return Interlocked.Increment(ref _nextMessageID);
    }

    /// <summary>
    /// Serializes the specified message.
    /// </summary>
    /// <returns>The pipe message.</returns>
    protected byte[] Serialize(PipeMessage message)
    {
        return this.MessageSerialization.Serialize(message);
    }

    /// <summary>
    /// De-serializes the specified data.
    /// </summary>
    /// <param name="data">The raw data to de-serialize.</param>
    /// <returns>The pipe message.</returns>
    protected PipeMessage Deserialize(byte[] data)
    {
        return this.MessageSerialization.Deserialize(data);
    }

    /// <summary>
    /// Starts reading messages from the pipe opponent and raises the <see cref="MessageReceived" /> event for each received message.
    /// </summary>
    protected void StartMessageReaderAsync()
    {
        this.StartByteReaderAsync((data) =>
        {
            try
            {
                var message = this.Deserialize(data);
                this.WriteMessageToLog(message, true);
                this.MessageReceived?.Invoke(this, new PipeMessageEventArgs(message));
            }
            catch (Exception)
            {
                throw;
            }
        });
    }

    /// <summary>
    /// Starts an async. request to read a data frame from the pipe opponent.
    /// </summary>
    /// <remarks>A data frame is data prepended by data length. </remarks>
    private void StartByteReaderAsync(Action<byte[]> dataReceivedHandler)
    {
        var dataLengthBytesCount = 4;
        var dataLength = new byte[dataLengthBytesCount];

        // Read length of message.
        var stream = this.PipeStream;
        _ = stream?.ReadFrameAsync(dataLength, dataLengthBytesCount)
            .ContinueWith(t =>
            {
                if (t.IsFaulted || t.IsCanceled || t.Result == 0)
                    this.Closed?.Invoke(this, EventArgs.Empty);
                else
                {
                    // Has size.
                    var dataSize = BitConverter.ToInt32(dataLength, 0);
                    if (dataSize < 0 || dataSize > Array.MaxLength)
                    {
                        this.ReaderFailed?.Invoke(this, new PipeErrorEventArgs(new InvalidDataException($"Invalid message length {dataSize}.")));
                        return;
                    }
                    var messageData = new byte[dataSize];

                    // Read the messageData.
                    _ = this.PipeStream.ReadFrameAsync(messageData, dataSize)
                    .ContinueWith((t2) =>
                    {
                        if (t2.IsFaulted || t2.IsCanceled || t2.Result == 0)
                            this.Closed?.Invoke(this, EventArgs.Empty);
                        else
                        {
                            // Process message.
                            dataReceivedHandler(messageData);

                            // Restart the reader.
                            this.StartByteReaderAsync(dataReceivedHandler);
                        }
                    }, CancellationToken.None, TaskContinuationOptions.None, TaskScheduler.Default)
                    .ContinueWith((b) =>
                    {
                        if (b.IsFaulted || b.IsCanceled)
                            this.ReaderFailed?.Invoke(this, new PipeErrorEventArgs(b.IsFaulted ? b.Exception : null));
                    }, CancellationToken.None, TaskContinuationOptions.None, TaskScheduler.Default);
                }
            }).ContinueWith(t =>
            {
                if (t.IsFaulted || t.IsCanceled)
                    this.ReaderFailed?.Invoke(this, new PipeErrorEventArgs(t.IsFaulted ? t.Exception : null));
            });
    }

    /// <summary>
    /// Method is called by SendMessage, before a message is sent to the opponent.
    /// The implementation of deriving classes can overwrite it to log or trace the message object.
    /// </summary>
    /// <param name="message">The request message that is going to be sent to the pipe opponent.</param>
    protected virtual void WriteMessageToLog(PipeMessage message, bool received = false)
    {
    }

    /// <summary>
    /// Called when a message has been received.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="PipeMessageEventArgs" /> instance containing the event data.</param>
    protected virtual void OnMessageReceived(object sender, PipeMessageEventArgs e)
    {
        if (e.Message is ResponseMessage responseMessage
            && this._responseTasks.TryGetValue(responseMessage.RequestID, out var tcs))
        {
            // The response belongs to a request; its request may have timed out already.
            _ = tcs.TrySetResult(responseMessage);
        }
    }

    #endregion
}
