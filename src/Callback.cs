namespace Shell.NET.TextTransform
{
	using System;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Delegate implemented by user code that has a regular expression handler.
    /// </summary>
	public delegate void PatternCallback(Regex regex, Match match);
    
    /// <summary>
    /// Delegate implemented by user code that has a simple regular expression 
    /// handler.
    /// </summary>
	public delegate void Callback();
}
