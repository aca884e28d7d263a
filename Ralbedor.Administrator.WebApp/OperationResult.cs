namespace Ralbedor.Administrator.WebApp
{
    /// <summary>
    /// Ответ JSON об успешно выполненной операции
    /// </summary>
    public class SuccessResult
    {
        /// <summary>
        /// Always true, so clients branch on one flag. FailureResult is a separate type, not a
        /// subclass.
        /// </summary>
        public bool Success { get { return true; } }
    }

    /// <summary>
    /// Ответ JSON об успешно выполненной операции с её результатом
    /// </summary>
    public class SuccessResult<T> : SuccessResult
    {
        public SuccessResult(T data)
        {
            Data = data;
        }

        public T Data { get; private set; }
    }

    /// <summary>
    /// Ответ JSON об ошибке операции
    /// </summary>
    public class FailureResult<T>
    {
        public FailureResult(T error)
        {
            Error = error;
        }

        /// <summary>
        /// Always false, so both result shapes expose the same Success key.
        /// </summary>
        public bool Success { get { return false; } }

        public T Error { get; private set; }
    }
}
