// Stands in for the assembly attributes of the store client library: lets the test project
// reach the stand-in's internal billing switch.
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("AvenueClient.Tests")]
