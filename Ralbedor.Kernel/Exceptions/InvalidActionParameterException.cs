/*
 * Signals that an operator action lacked an extra parameter; the expected type name goes into both
 * the message and ExpectedParameterType.
 */
using System;

namespace Ralbedor.Kernel.Exceptions
{
  public class InvalidActionParameterException : Exception
  {
    public string ExpectedParameterType { get; internal set; }
    public InvalidActionParameterException(string expectedParameterType) 
      : base(string.Format("Действие оператора ожидала дополнительный параметр с типом - {0}", expectedParameterType))
    {
      ExpectedParameterType = expectedParameterType;
    }
  }
}
