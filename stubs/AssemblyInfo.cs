// The host and the tests read the stand-ins' records (sounds played, URLs opened) that are not
// part of the packages' own API.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Host")]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Game.Tests")]
