/*
 * Holds one value of type T that the caretaker passes between itself and originators.
 */
namespace DataStore
{

    public class Memento <T>
    {
        private T state;

        public T GetState(){ return state;}

        public void SetState(T state){ this.state = state;}
    }
}
