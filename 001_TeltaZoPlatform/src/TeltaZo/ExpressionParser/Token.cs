/*
 * Flag values for expression tokens. Because Number is 0, a mask test can't detect it; it matches
 * only by equality.
 */
using System;


namespace TeltaZo.ExpressionParser
{
  [Flags]
  public enum Token : long
  {
    Number = 0L,
    LeftParen = 1L,
    RightParen = 2L,
    Plus = 4L,
    Minus = 8L,
    Divide = 16L,
    Multiply = 32L,
    Angstrom = 64L,
    Centimeter = 128L,
    Feet = 256L,
    Inches = 512L,
    Meter = 1024L,
    Uin = 2048L,
    Micron = 4096L,
    Mils = 8192L,
    Millimeter = 16384L,
    Nanometer = 32768L,
    Angle = 68719476736L,
    Percent = 137438953472L,
    /// <summary>
    /// A mask of bits 6 to 15 (Angstrom to Nanometer, 65472) plus Angle and Percent, so token &amp;
    /// Units is nonzero for any unit token.
    /// </summary>
    Units = 206158495680L,
    End = 65536L,
    Error = 131072L,
    Unknown = 262144L,
    Sin = 524288L,
    Cos = 1048576L,
    Tan = 2097152L,
    Sec = 4194304L,
    CoSec = 8388608L,
    CoTan = 16777216L,
    ArcSin = 33554432L,
    ArcCos = 67108864L,
    Atn = 134217728L,
    ArcSec = 268435456L,
    ArcCoTan = 536870912L,
    Abs = 1073741824L,
    Exp = 2147483648L,
    Log = 4294967296L,
    Sqr = 8589934592L,
    Int = 17179869184L,
    Sgn = 34359738368L,
    /// <summary>
    /// A mask of bits 19 to 35, Sin through Sgn, so token &amp; Functions is nonzero for any
    /// function token.
    /// </summary>
    Functions = 68718952448L
  }
}
