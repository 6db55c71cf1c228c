/*
 * Internal exception type whose constructors pass a message and optional inner cause straight to
 * Exception.
 */
using System;

namespace Cue.Data
{
  internal class CueException : Exception
  {
    public CueException(string message)
      : base(message)
    {
    }

    public CueException(string message, Exception innerException)
      : base(message, innerException)
    {
    }
  }
}
