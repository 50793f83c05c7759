// Stand-in for the Tesserae UI library: checks a group of components (and callbacks) together and reports the group's state.
using System;
using System.Collections.Generic;

namespace Tesserae
{
    public sealed class Validator
    {
        private sealed class Entry
        {
            public ICanValidate Component;
            public Func<string> Check;   // the error message, or null/empty when valid
            public bool Touched;          // errors show only once the user changed the value (or IsValid was asked)
        }

        private readonly List<Entry> _entries = new List<Entry>();
        private readonly List<(Func<bool> isInvalid, Action onRevalidation)> _callbacks = new List<(Func<bool>, Action)>();
        private event Action<ValidationState> ValidationChanged;

        public Validator OnValidation(Action<ValidationState> onValidation)
        {
            ValidationChanged += onValidation;
            return this;
        }

        // A component's check runs again each time its value changes (validateNow: also once now); its error shows once the user has changed the value.
        public void Register<T>(T component, Func<T, string> validate, bool validateNow = true) where T : ICanValidate<T>
        {
            var entry = new Entry { Component = component, Check = () => validate(component) };
            _entries.Add(entry);
            component.Attach(_ =>
            {
                entry.Touched = true;
                Revalidate();
            });
            if (validateNow) Revalidate();
        }

        // isInvalid returns true while the condition it checks is not met.
        public void RegisterFromCallback(Func<bool> isInvalid, Action onRevalidation)
        {
            _callbacks.Add((isInvalid, onRevalidation));
        }

        // Shows every error and tells whether all checks pass.
        public bool IsValid
        {
            get
            {
                foreach (var e in _entries) e.Touched = true;
                return RunRevalidation() == ValidationState.Valid;
            }
        }

        public void Revalidate() => _ = RunRevalidation();

        // Hides the shown errors until values change again, and reports the current state.
        public void ResetState()
        {
            foreach (var e in _entries)
            {
                e.Touched = false;
                e.Component.IsInvalid = false;
                e.Component.Error = "";
            }
            RunRevalidation();
        }

        private ValidationState RunRevalidation()
        {
            var valid = true;
            foreach (var e in _entries.ToArray()) valid &= Validate(e);
            foreach (var (isInvalid, onRevalidation) in _callbacks.ToArray())
            {
                valid &= !isInvalid();
                onRevalidation?.Invoke();
            }
            var state = valid ? ValidationState.Valid : ValidationState.Invalid;
            ValidationChanged?.Invoke(state);
            return state;
        }

        private static bool Validate(Entry e)
        {
            var error = e.Check();
            var valid = string.IsNullOrEmpty(error);
            if (e.Touched)
            {
                e.Component.Error = error ?? "";
                e.Component.IsInvalid = !valid;
            }
            return valid;
        }
    }
}
