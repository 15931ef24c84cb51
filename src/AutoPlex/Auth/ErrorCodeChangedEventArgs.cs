/*
 * Event arguments that carry one AppErrorCode status, fixed when the object is constructed.
 */
using System;

namespace AutoPlex.Auth;

public class ErrorCodeChangedEventArgs : EventArgs
{
    public readonly PelraVik.AppErrorCode Status;

    public ErrorCodeChangedEventArgs(PelraVik.AppErrorCode status)
    {
        Status = status;
    }
}
