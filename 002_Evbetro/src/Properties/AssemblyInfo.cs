using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Evbetro.Tests")]
