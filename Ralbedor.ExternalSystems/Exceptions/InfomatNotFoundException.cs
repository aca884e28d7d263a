using System;
using Ralbedor.ExternalSystems.Resources;

namespace Ralbedor.ExternalSystems.Exceptions
{
    /// <summary>
    /// Класс описывающий исключение - информат не найден
    /// </summary>
    public class InfomatNotFoundException : Exception
    {
        #region [ Properties ]

        /// <summary>
        /// ID инфомата
        /// </summary>
        public int InfomatID { get; private set; }

        #endregion [ Properties ]
        #region [ Initialize ]

        /// <summary>
        /// Инициализация класса <see cref="InfomatNotFoundException"/> class.
        /// </summary>
        /// <param name="infomatID">ID инфомата</param>
        public InfomatNotFoundException(int infomatID)
            : base(string.Format(Resources.Exceptions.INFOMAT_NOT_FOUND, infomatID))
        {
            // The message already contains the ID through the resource format string; this
            // property also exposes it as a number, so handlers need not parse the message.
            InfomatID = infomatID;
        }

        #endregion [ Initialize ]
    }
}
