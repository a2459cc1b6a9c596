/*
 * Shared holder of exactly two IdGenerator counters, reached by index 0 or 1; any other index
 * throws IndexOutOfRangeException. DateWatcher resets both to 0 at midnight.
 */
namespace Database
{
    public class IdGeneratorMgr
    {
        //单列模式
        private static IdGeneratorMgr _instance = null;
        public static IdGeneratorMgr Instance { get { return GetInstance(); } }

        private IdGenerator[] _gen;

        private IdGeneratorMgr()
        {
            _gen = new IdGenerator[2];
            _gen[0] = new IdGenerator();
            _gen[1] = new IdGenerator();
        }

        public IdGenerator Get(int index)
        {
            return _gen[index];
        }

        static private IdGeneratorMgr GetInstance()
        {
            if (_instance == null)
            {
                _instance = new IdGeneratorMgr();
            }
            return _instance;
        }
    }
}
