/*
 * Declares an internal attribute whose constructor accepts a property name but stores none.
 */
using System;

namespace GraphDB.Schema
{
    internal class JsonPropertyNameAttribute : Attribute
    {
        public JsonPropertyNameAttribute(string propertyName)
        {
        }
    }
}
