/*
 * Keeps one memento per originator for each state type T, through a lazily created singleton
 * Caretaker<T> per type. Every Caretaker constructed registers itself in a shared static list, so
 * Clear can dispose all of them at once. Disposing a Caretaker<T> empties its mementos and drops
 * the singleton, so the next access builds a fresh one. Initialize must run for an originator
 * before GetState, SaveState or RestoreState, which look the originator up in the dictionary.
 */
using System;
using System.Collections.Generic;

namespace DataStore
{

    // Temporary class to help the runtime collection of caretakers
    public class Caretaker: IDisposable
    {
        /// <summary>
        /// Shared by every Caretaker&lt;T&gt;, since the generic class inherits this static field;
        /// it is created on the first construction and set back to null by Clear.
        /// </summary>
        public static List<Caretaker> caretakers;

        public Caretaker () 
        {
            if (caretakers == null) {
                caretakers = new List<Caretaker>();
            }
            caretakers.Add(this);
        }

        public static void Clear()
        {
            // no need to work if its clear.
            if (caretakers == null) {
                return;
            }

            // Dispose removes each caretaker from caretakers, so looping over the live list would
            // change it mid-loop; the copy avoids that.
            var clonedCaretakers = new List<Caretaker>(caretakers);
            foreach (var c in clonedCaretakers)
            {
                c.Dispose();
            }
            caretakers.Clear();
            caretakers = null;
        }


        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing){
                caretakers.Remove(this);
            }
        }        

    }


    public class Caretaker <T>: Caretaker
    {
        static Caretaker<T> _instance;
        /// <summary>
        /// Keyed by originator and filled only by Initialize.
        /// </summary>
        Dictionary<Originator<T>, Memento<T>> mementos=new Dictionary<Originator<T>, Memento<T>>(); 

        // Singleton instance
        static Caretaker<T> Instance{
            get{
                if (_instance==null)
                    _instance = new Caretaker<T>();
                return _instance;
            }
        } 


        public static IEnumerable<Originator<T>> GetOriginators()
        {
            return Instance.mementos.Keys;
        }

        // Set the current state
        public static void SetState(Originator<T> originator, T state)
        {
            // Hands the originator a new memento without storing it, so GetState and RestoreState
            // still use the memento set by Initialize.
            Memento<T> mem = new Memento<T>();
            mem.SetState(state);
            originator.SetMemento(mem);
        }

        public static T GetState(Originator<T> originator)
        {
            // Throws KeyNotFoundException if Initialize was never called for this originator.
            Memento<T> mem= Instance.mementos[originator];
            return mem.GetState();
        }

        public static void Initialize(Originator<T> originator, T state)
        {
            Memento<T> mem = new Memento<T>();
            mem.SetState(state);
            Instance.mementos[originator]=mem;
            originator.SetMemento(mem);
        }

        public static void SaveState(Originator<T> originator)
        {
            Memento<T> mem= Instance.mementos[originator];
            originator.CreateMemento(mem);
        }

        public static void RestoreState(Originator<T> originator)
        {
            Memento<T> mem= Instance.mementos[originator];
            if (mem != null)
            {
                originator.SetMemento(mem);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing){
                mementos.Clear();
                // With the singleton cleared, Instance creates a new, registered caretaker on next
                // use.
                _instance = null;
            }
            base.Dispose(disposing);
        }        
    }
}
