/*
 * Lists the outcomes of a user check, numbered 0 through 4 in order.
 */
namespace Ralbedor.Kernel.Security.Model
{
    public enum CheckUserResult
    {
        Fail = 0,
        Success,
        SuccessNeedChangePassword,
        SuccessPasswordExpired,
        UserDeactivated
    }
}
