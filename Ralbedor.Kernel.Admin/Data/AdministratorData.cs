/*
 * Runs the settings stored procedures. GetSettings returns an open reader that the caller must
 * read and dispose, and SaveSetting writes one name and value pair, both as VarChar.
 */
using System.Data;
using Ralbedor.Kernel.Common.Data;

namespace Ralbedor.Kernel.Admin.Data
{
    class AdministratorData
    {
        internal IDataReader GetSettings(IStoreConnection connection)
        {
            using (IDbCommand cmd = connection.NextCommand("adm.AdministratorData_GetSettings"))
            {
                // The command is disposed on return, while the reader stays with the caller.
                return cmd.ExecuteReader();
            }
        }

        internal void SaveSetting(IStoreConnection connection, string settingName, string settingValue)
        {
            using (IDbCommand cmd = connection.NextCommand("adm.AdministratorData_SaveSetting"))
            {
                cmd.AddParameter("@SettingName", SqlDbType.VarChar, settingName);
                cmd.AddParameter("@SettingValue", SqlDbType.VarChar, settingValue);

                cmd.ExecuteNonQuery();
            }
        }
    }
}
