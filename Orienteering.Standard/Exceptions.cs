/*
 * Declares three exception types with no members of their own, distinguished only by type.
 */
using System;

namespace Orienteering.Standard {

    public class AlreadyExists : Exception { }
    public class DoesntExist : Exception { }
    public class None : Exception { }

}
