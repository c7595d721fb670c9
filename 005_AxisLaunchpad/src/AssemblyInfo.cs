using System.Runtime.CompilerServices;

// The tests replace MainForm.StartProcess to see what the launcher would start.
[assembly: InternalsVisibleTo("Alrivio.Tests")]
