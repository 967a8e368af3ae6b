/*
 * Exception carrying an ErrorResponse code. The private constructor leaves the two static
 * properties as the only way to create one, and each read of them builds a new instance.
 */
using System;

namespace selraRen.Communication
{
  public class SelraRenException : Exception
  {
    public enum ErrorResponse { BadRequest, Unauthorized, Forbidden, NotFound }

    public ErrorResponse ErrorCode { get; private set; }

    public static SelraRenException UnauthorizedAccess => new SelraRenException("The client does not have access rights to the content") { ErrorCode = ErrorResponse.Forbidden };

    public static SelraRenException Unauthenticated => new SelraRenException("Wrong credentials. The client's identity is unknown to the server") { ErrorCode = ErrorResponse.Unauthorized };

    private SelraRenException(string msg) : base(msg)
    {
    }
  }
}
