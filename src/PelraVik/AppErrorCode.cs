/*
 * Success is 1, so default(AppErrorCode) is InvalidUserId, not Success. The only negative codes
 * are InvalidServer and CannotConnect.
 */
namespace PelraVik;

public enum AppErrorCode : int
{
    InvalidServer = -2,
    CannotConnect = -1,
    InvalidUserId = 0,
    Success = 1,
    InvalidPassword = 2,
    UsageExpired = 3,
    UserBlocked = 4,
    LoginDuplicated = 5,
    SessionOut = 10,
    ReconnectTimeout = 30,
    InvalidParameter = 255,
    NotExsistsUserId = 256,
    NotMatchedMacAddress = 257,
    ExpiredUserId = 258,
}
