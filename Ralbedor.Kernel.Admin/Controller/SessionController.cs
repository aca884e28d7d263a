namespace Ralbedor.Kernel.Admin.Controller
{
    using Ralbedor.Kernel.Admin.Data;
    using Ralbedor.Kernel.Admin.Model;
    using Ralbedor.Kernel.Common.Data;
    using System;
    using System.Collections.Generic;
    using System.Data;
    
    /// <summary>
    /// Контроллер для работы с группами рабочих смен
    /// </summary>
    public class SessionController
    {
        private SessionData _data;

        /// <summary>
        /// Конструктор класса <see cref="SessionController"/>
        /// </summary>
        public SessionController()
        {
            _data = new SessionData();
        }

        /// <summary>
        /// Получает список групп рабочих смен
        /// </summary>
        /// <param name="connectionType">Объект доступа к хранилищу данных БД</param>
        /// <returns>Список групп рабочих смен</returns>
        public List<Session> GetList(IStoreConnectionType connectionType)
        {
            // Returns an empty list when the store has no rows. The reader is disposed before the
            // connection, as the using blocks nest.
            List<Session> list = new List<Session>();
            using (IStoreConnection connection = connectionType.CreateConnection())
            using (IDataReader reader = _data.GetList(connection))
            {
                while (reader.Read())
                {
                    // Columns are read by name, so the result set must expose ID, Name,
                    // RequireWorkTime and TimeDelta, the last two readable as TimeSpan.
                    list.Add(new Session
                    {
                        ID = reader.GetValue<Int32>("ID"),
                        Name = reader.GetValue<String>("Name"),
                        RequireWorkTime = reader.GetValue<TimeSpan>("RequireWorkTime"),
                        TimeDelta = reader.GetValue<TimeSpan>("TimeDelta")
                    });
                }
            }
            return list;
        }
    }

}
