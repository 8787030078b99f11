// The tests (tests/IxdaNix.Tests) reach the library's internal classes.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("IxdaNix.Tests")]
