namespace Evbetro.IrdaApi
{
    /// <summary>
    /// Holds an operation's outcome. Result is true only when ErrorCode is NoError, except when the
    /// error-code constructor is given NoError.
    /// </summary>
    public class IrdaResult<T>
    {
        /// <summary>
        /// Inizializza un istanza della classe indicando solo il risultato del operazione.
        /// </summary>
        /// <param name="result"></param>
        public IrdaResult(bool result)
        {
            this.Result = result;
            if (result == true)
            {
                this.ErrorCode = ErrorCodeType.NoError;
            }
            else
            {
                this.ErrorCode = ErrorCodeType.GenericError;
            }
        }

        /// <summary>
        /// Inizializza un istanza della classe indicando il risultato e l'oggetto tipizzato richiesto.
        /// </summary>
        /// <param name="data"></param>
        public IrdaResult(T data)
        {
            // Passing data always counts as success, even when the data is null or default.
            this.Result = true;
            this.Data = data;
            this.ErrorCode = ErrorCodeType.NoError;
        }

        /// <summary>
        /// Inizializza un istanza della classe indicando il codice di errore.
        /// </summary>
        /// <param name="code"></param>
        public IrdaResult(ErrorCodeType code)
        {
            // This constructor always marks a failure, and Data keeps the default value of T.
            this.Result = false;
            this.ErrorCode = code;
        }

        /// <summary>
        /// Ottiene il risultato del operazione che ha restituito l'istanza.
        /// </summary>
        public bool Result
        {
            get;
            private set;
        }

        /// <summary>
        /// Ottiene se disponibile il dato restituito dal operazione al quale è riferito.
        /// </summary>
        public T Data
        {
            get;
            private set;
        }

        /// <summary>
        /// Ottiene il codice di errore.
        /// </summary>
        public ErrorCodeType ErrorCode
        {
            get;
            private set;
        }
    }
}
