using System;

namespace Evbetro.IrdaApi.MinProt
{
    /// <summary>
    /// Rappresenta le informazioni relative all'evento ricezione comando.
    /// </summary>
    public class CommandReceiveEventArg : EventArgs
    {
        /// <summary>
        /// Inizializza una nuova istanza della classe.
        /// </summary>
        /// <param name="command"></param>
        public CommandReceiveEventArg(MinProtCommand command)
        {
            // Stores the received command exactly as given; null is not checked.
            this.FrameCommand = command;
        }

        /// <summary>
        /// Restituisce il comando ricevuto.
        /// </summary>
        public MinProtCommand FrameCommand
        {
            get;
            set;
        }
    }
}
