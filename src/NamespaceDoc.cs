namespace Shell.NET.TextTransform
{
    using LR.App;
    using LR.IO;
	
	/// <summary>
	/// The NamespaceDoc class is simply for NDoc and MSDN to find a place to put the 
    /// documentation for this namespace.
    /// </summary>
    class NamespaceDoc
    {
	}
}
