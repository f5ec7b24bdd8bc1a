/*
 * Enumerates three result kinds; default(ResultType) is Disq, since Disq is the zero value.
 */
namespace Orienteering.Standard
{

    public enum ResultType
    {
        Disq, Ok, None
    }
}
