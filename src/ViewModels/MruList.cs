namespace Renmenia.ViewModels
{
    // The most recently used servers, kept under a name and limited to a number of entries
    public class MruList
    {
        private readonly string name;
        private readonly int size;

        public MruList(string name, int size)
        {
            this.name = name;
            this.size = size;
        }
    }
}
