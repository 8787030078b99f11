// The tests (tests/IxdaNix.Tests) reach the add-in's internal classes.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("IxdaNix.Tests")]
