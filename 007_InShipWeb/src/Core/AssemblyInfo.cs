// The test project reaches the engines behind the licence check (never the components past it).
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Tests")]
