/*
 * Contract for an action that renders its options for an item, with accept and cancel callbacks,
 * and estimates its height.
 */
using System;
using Tesserae;

namespace Mosaik.Components
{
    internal interface IMultiOptionsAction<T>
    {
        string Title { get; }
        IComponent RenderOptions(T item, Action onAccept, Action onCancel);
        UnitSize EstimateHeight();
    }
}
