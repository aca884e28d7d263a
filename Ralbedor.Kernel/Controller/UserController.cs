/*
 * Looks up a user's numeric ID by NT login and updates a user's registration, each through
 * UserData on its own disposable connection. A blank or whitespace login is only traced as an
 * error and is not rejected, so the call still reaches the store with it.
 */
using System;
using System.Diagnostics;
using Ralbedor.Kernel.Common.Data;
using Ralbedor.Kernel.Data;

namespace Ralbedor.Kernel.Controller
{
	public class UserController
	{
		private UserData _data;
				
		public UserController()
		{
			_data = new UserData();
		}

		public int GetUserID(IStoreConnectionType connectionType, string ntLogin)
		{
			if (string.IsNullOrWhiteSpace(ntLogin))
			{
				Trace.TraceError("Указан не корректный NT логин пользователя - {0}", ntLogin);
			}

			try
			{
				using (IStoreConnection connection = connectionType.CreateConnection())
				{
					return _data.GetUserID(connection, ntLogin);
				}
			}
			catch (Exception e)
			{
				var msg = string.Format("Пользователь с NT логином {0} не зарегистрирован в системе.", ntLogin);
				Trace.TraceError(msg + " - " + e.Message);
				throw new Exception(msg, e);
			}
		}

		public int UpdateRegistration(IStoreConnectionType connectionType, string ntLogin, string fio)
		{
			if (string.IsNullOrWhiteSpace(ntLogin))
			{
				Trace.TraceError("Указан не корректный NT логин пользователя - {0}", ntLogin);
			}

			using (IStoreConnection connection = connectionType.CreateConnection())
			{
				return _data.UpdateRegistration(connection, ntLogin, fio);
			}
		}		
	}
}
