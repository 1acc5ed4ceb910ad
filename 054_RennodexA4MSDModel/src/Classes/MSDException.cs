/*
 * Message-only exception this model throws for unknown type codes.
 */
using System;

namespace Rennodex.A4MSD.Model.Classes
{
   public class MSDException : Exception
   {
      public MSDException(string message) : base(message) {}
   }
}
