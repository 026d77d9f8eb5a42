/*
 * Opens internals to the unit-test assembly and declares an attribute that ignores its argument.
 */
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("PowerSyncPro.Agents.UnitTest")]

namespace A
{
  class AssemblyInfoAttribute : Attribute
  {
    public AssemblyInfoAttribute(string str) { }
  }
}
