/*
 * Generic interface whose two methods each take a Memento<T>.
 */
namespace DataStore
{
    public interface Originator<T>
    {
        void SetMemento(Memento<T> memento);

        void CreateMemento(Memento<T> memento);
    }
}
