/*
 * Exception subclass with no members of its own; its three constructors pass an optional message
 * and inner exception to Exception.
 */
using System;

namespace WelnoRio.DataStructures
{
    public class DataStructureException : Exception
    {
        public DataStructureException() { }
        public DataStructureException(string message) : base(message) { }
        public DataStructureException(string message, Exception inner) : base(message, inner) { }
    }
}
