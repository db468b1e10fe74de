/*
 * The outcome type returned by the kit's operations: Result holds errors and warnings, and
 * Result<T> adds a value. The static factories turn a value, an exception, or both into a result.
 * A DataErrorException is unpacked into its own error and warning collections, while any other
 * exception becomes a single error through ErrorCollection.Add(Exception).
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace Obdenix.ExtensionKit
{
    [DataContract]
    public class Result<T> : Result
    {
        [DataMember(Order = 2)]
        [JsonPropertyName("v")]
        public T Value { get; set; }

        public Result() { }

        public Result(T value)
        {
            Value = value;
        }

        public Result(T value, ErrorCollection errors, WarningCollection warnings) : base(errors, warnings)
        {
            Value = value;
        }
    }

    [DataContract]
    [DebuggerDisplay("Errors = {Errors.Count}, Warnings = {Warnings.Count}")]
    public class Result
    {
        [DataMember(Order = 0)]
        [JsonPropertyName("e")]
        public ErrorCollection Errors { get; set; }

        [DataMember(Order = 1)]
        [JsonPropertyName("w")]
        public WarningCollection Warnings { get; set; }

        public Result()
        {
            Errors = new ErrorCollection();
            Warnings = new WarningCollection();
        }

        /// <summary>
        /// Null collections are replaced with empty ones, so this constructor never leaves Errors
        /// or Warnings null.
        /// </summary>
        public Result(ErrorCollection errors, WarningCollection warnings)
        {
            Errors = errors ?? new ErrorCollection();
            Warnings = warnings ?? new WarningCollection();
        }

        public static Result FromError(Exception exception) 
        {
            if (exception is DataErrorException dataErrorException)
            {
                // The exception's collections are reused as they are, so a later change to one
                // shows in the other.
                return new Result(dataErrorException.Result.Errors, dataErrorException.Result.Warnings);
            }

            // The initializer calls ErrorCollection.Add(Exception), so a null exception leaves the
            // result with no errors at all.
            return new Result(new ErrorCollection() { exception }, null);
        }

        public static Result<TResult> FromError<TResult>(Exception exception) 
        {
            if (exception is DataErrorException dataErrorException)
            {
                return new Result<TResult>(default, dataErrorException.Result.Errors, dataErrorException.Result.Warnings);
            }

            return new Result<TResult>(default, new ErrorCollection() { exception }, null);
        }

        public static Result<TResult> FromValue<TResult>(TResult value) 
        {
            return new Result<TResult>(value);
        }

        /// <summary>
        /// Keeps a partial value alongside the errors that the exception describes.
        /// </summary>
        public static Result<TResult> FromValue<TResult>(TResult value, Exception exception)
        {
            if (exception is DataErrorException dataErrorException)
            {
                return new Result<TResult>(value, dataErrorException.Result.Errors, dataErrorException.Result.Warnings);
            }

            return new Result<TResult>(value, new ErrorCollection() { exception }, null);
        }

        public static Result<TResult> FromValue<TResult>(TResult value, ErrorCollection errors, WarningCollection warnings)
        {
            return new Result<TResult>(value, errors, warnings);
        }
    }
}
