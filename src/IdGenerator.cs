/*
 * Counter whose Next getter increments before returning, so after construction, or after setting
 * Next to 0, the first read yields 1.
 */
namespace Database
{
    public class IdGenerator
    {
        private int _id;

        public int Next
        {
            get
            {
                _id++;
                return _id;
            }
            set
            {
                _id = value;
            }
        }

        public IdGenerator()
        {
            _id = 0;
        }


    }
}
