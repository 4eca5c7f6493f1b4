/*
 * Exception type that AlgoManager throws when a tissue would need a decompression level above its
 * maximum of eight.
 */
using System;

namespace Evbetro.Algo
{
    public class AlgoException : Exception
    {
        public AlgoException()
        {
        }

        public AlgoException(string message)
            : base(message)
        {
        }

        public AlgoException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
