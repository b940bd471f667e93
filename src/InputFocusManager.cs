/*
 * Routes input to registered handlers by priority. Register keeps the claim list sorted from
 * highest to lowest priority. Dispatch walks that list in order and passes the event to each claim
 * whose Condition is true, stopping as soon as a Handler returns true. GetActiveClaim returns the
 * first claim whose condition holds, without calling any handler.
 */
using System;
using System.Collections.Generic;

namespace Richman11Accessibility
{
    public class FocusClaim
    {
        public string Name { get; }
        public int Priority { get; }
        public Func<bool> Condition { get; }
        public Func<eTouchType, eJoyType, int, float, float, bool> Handler { get; }

        public FocusClaim(string name, int priority,
            Func<bool> condition,
            Func<eTouchType, eJoyType, int, float, float, bool> handler)
        {
            Name = name;
            Priority = priority;
            Condition = condition;
            Handler = handler;
        }
    }

    public static class InputFocusManager
    {
        private static readonly List<FocusClaim> _claims = new List<FocusClaim>();

        public static FocusClaim Register(string name, int priority,
            Func<bool> condition,
            Func<eTouchType, eJoyType, int, float, float, bool> handler)
        {
            var claim = new FocusClaim(name, priority, condition, handler);

            int index = 0;
            // Inserts after every claim with an equal or higher priority, so claims of equal
            // priority keep their registration order. Example: with priorities [10, 5, 5], a new 5
            // goes to index 3 and a new 7 goes to index 1.
            while (index < _claims.Count && _claims[index].Priority >= priority)
                index++;
            _claims.Insert(index, claim);

            DebugLogger.Log(LogCategory.Handler, "InputFocusManager",
                $"Registered: {name} (priority={priority}, position={index}/{_claims.Count})");
            return claim;
        }

        public static void Unregister(FocusClaim claim)
        {
            // Removes the first matching reference; an unregistered claim leaves the list
            // unchanged.
            _claims.Remove(claim);
        }

        public static FocusClaim GetActiveClaim()
        {
            for (int i = 0; i < _claims.Count; i++)
            {
                if (_claims[i].Condition())
                    return _claims[i];
            }
            return null;
        }

        public static bool Dispatch(eTouchType type, eJoyType state, int p, float value1, float value2)
        {
            // A handler that returns false lets lower-priority claims try next. Returns false when
            // no claim takes the event.
            for (int i = 0; i < _claims.Count; i++)
            {
                if (_claims[i].Condition())
                {
                    DebugLogger.Log(LogCategory.Handler, "InputFocusManager",
                        $"Dispatch → {_claims[i].Name} (pri={_claims[i].Priority}): type={type} state={state}");
                    if (_claims[i].Handler(type, state, p, value1, value2))
                        return true;
                }
            }
            return false;
        }
    }
}
