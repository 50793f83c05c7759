/*
 * Extends Stack with a predicate-based removal that keeps the surviving elements in their original
 * order.
 */
using System.Collections.Generic;

namespace Mosaik.Components
{
    internal static class StackExtensions
    {
        public static void RemoveAll<T>(
            this Stack<T> myStack,
            System.Func<T, bool> elementsToRemove)
        {
            var tempStack = new Stack<T>();

            while (myStack.Count > 0)
            {
                var element = myStack.Pop();
                if (!elementsToRemove(element)) { tempStack.Push(element); }
            }


            // The first loop reversed the kept elements, so popping them back reverses them again
            // and restores the original top-to-bottom order.
            while (tempStack.Count > 0)
            {
                myStack.Push(tempStack.Pop());
            }
        }
    }
}
