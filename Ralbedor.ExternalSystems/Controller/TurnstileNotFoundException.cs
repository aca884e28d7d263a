namespace Ralbedor.ExternalSystems.Controller
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Класс для исключения "турникет не найден"
    /// </summary>
    [Serializable]
    class TurnstileNotFoundException : Exception
    {
        /// <summary>
        /// ID турникета, по которому не найдена информация
        /// </summary>
        public string TurnstileId { get; private set; }

        /// <summary>
        /// Конструктор
        /// </summary>
        public TurnstileNotFoundException()
        {
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="turnstileID">ID турникета</param>
        public TurnstileNotFoundException(string turnstileID)
            : base("Турникет не найден. ID=" + turnstileID)
        {
            // The value is kept separately from the message so handlers can read the ID without
            // parsing text; the parameterless constructor leaves it null.
            TurnstileId = turnstileID;
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="turnstileID">ID турникета, по которому не найдена информация</param>
        /// <param name="innerException">Внутренняя ошибка</param>
        public TurnstileNotFoundException(string turnstileID, Exception innerException)
            : base("Турникет не найден. ID=" + turnstileID, innerException)
        {
            TurnstileId = turnstileID;
        }

        /// <summary>
        /// Конструктор для сериализации
        /// </summary>
        /// <param name="info">Информация о сериализации</param>
        /// <param name="context">Контекст</param>
        protected TurnstileNotFoundException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // The key must match the one written in GetObjectData; if it is absent, GetValue
            // throws a SerializationException and deserialization fails.
            TurnstileId = (string)info.GetValue("TurnstileId", typeof(string));
        }

        /// <summary>
        /// Добавляет в <see cref="SerializationInfo" /> объект исключения
        /// </summary>
        /// <param name="info">Данные о сериализованном объекте</param>
        /// <param name="context">Контекст</param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The base call stores the message, inner exception and stack trace; without it only
            // TurnstileId would survive serialization.
            base.GetObjectData(info, context);
            info.AddValue("TurnstileId", TurnstileId);
        }
    }
}
