/*
 * Empty class with only a parameterless constructor and no state.
 */
namespace OMN3Core
{
  public class MyClass
  {
    public MyClass()
    {
    }
  }
}
