/*
 * Immutable result record; HasException and Ex are separate properties, and nothing in the record
 * ties one to the other.
 */
using System;
using Choice.Lib.Models;

namespace Choice.Surescripts
{
    public record DirectoryResponse(
        bool IsSuccess,
        string Message,
        ResponseStatus Status,
        string BaseCall,
        bool HasException, 
        Exception Ex,
        string MessageID
        );
}
