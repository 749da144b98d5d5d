/*
 * Declares an empty class and an attribute type with no members.
 */
using System;

namespace AlnoLio
{
    class BWMethodAttributes
    {
    }

    public class BWNonUIMethod : Attribute
    {

    }
}
