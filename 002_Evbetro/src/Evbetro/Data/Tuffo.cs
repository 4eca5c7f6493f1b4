/*
 * A plain data holder for a number and a start and end index, each exposed as an Int32 read-write
 * property over a private field. Only the number can be set by a constructor; both indices default
 * to 0.
 */
using System;

namespace Evbetro.Data
{
    public class Tuffo
    {
        private int pnNumero;
        private int pnStartIndex;
        private int pnEndIndex;

        public Tuffo() 
        {        
        }

        public Tuffo(Int32 Numero)
        {         
            pnNumero = Numero;
        }


        public Int32 mnNumero
        {
            get { return pnNumero; }
            set { pnNumero = value; }
        }

        public Int32 mnStartIndex
        {
            get { return pnStartIndex; }
            set { pnStartIndex = value; }
        }

        public Int32 mnEndIndex
        {
            get { return pnEndIndex; }
            set { pnEndIndex = value; }
        }
    }
}
