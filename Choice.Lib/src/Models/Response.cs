/*
 * A positional record reporting a call's outcome: success flag, message, status, base call and any
 * exception, with HasException given separately from Ex.
 */
using System;


namespace Choice.Lib.Models {
    public record Response(
        bool IsSuccess,
        string Message,
        ResponseStatus Status,
        string BaseCall,
        bool HasException,
        Exception Ex
    ) { }
}
