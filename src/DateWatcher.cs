/*
 * Rolls storage over to a new day at local midnight. Start with a database stores it and arms a
 * timer for the time left until the next midnight. Each tick makes the new day's file or tables
 * through CreateFile, switches ActiveFile, resets both IdGenerators so the next id is 1, and
 * re-arms for the following midnight. Ticks run on a thread-pool thread, and their exceptions are
 * logged instead of escaping.
 */
using Common.Extension;
using System;
using System.Timers;

namespace Database
{
    public class DateWatcher
    {
        //单列模式
        private static DateWatcher _instance = null;
        public static DateWatcher Instance { get { return GetInstance(); } }

        private Timer _timer;

        AOIDatabase aoiDatabase;
        private DateWatcher()
        {
            _timer = new Timer();
            _timer.Elapsed += new ElapsedEventHandler(OnTick);
        }

        static private DateWatcher GetInstance()
        {
            if (_instance == null)
            {
                _instance = new DateWatcher();
            }
            return _instance;
        }
        public void Start( AOIDatabase _aoiDatabase)
        {
            _timer.Stop();
            this.aoiDatabase = _aoiDatabase;
            DateTime now = DateTime.Now;
            DateTime tomorrow = now.AddDays(1);
            DateTime midnight = new DateTime(tomorrow.Year, tomorrow.Month, tomorrow.Day, 0, 0, 0);
            TimeSpan ts = midnight - now;
            // Interval is in milliseconds and must be positive: at 23:59:30 it is 30000, and
            // within the last millisecond before midnight the division truncates to 0, so it is
            // raised to 1.
            _timer.Interval = Math.Max(1, ts.Ticks / TimeSpan.TicksPerMillisecond);
            _timer.Start();
        }

        /// <summary>
        /// Re-arms without changing the stored database; if none was ever given, ticks do nothing.
        /// </summary>
        public void Start()
        {
            _timer.Stop();
            DateTime now = DateTime.Now;
            DateTime tomorrow = now.AddDays(1);
            DateTime midnight = new DateTime(tomorrow.Year, tomorrow.Month, tomorrow.Day, 0, 0, 0);
            TimeSpan ts = midnight - now;
            _timer.Interval = Math.Max(1, ts.Ticks / TimeSpan.TicksPerMillisecond);
            _timer.Start();
        }

        public void Stop()
        {
            _timer.Stop();
        }

        void OnTick(object sender, EventArgs e)
        {
            try
            {
                if (aoiDatabase != null)
                {
                    string fileName = DateTime.Now.ToYMD() + ".accdb";
                    aoiDatabase.CreateFile(fileName);
                    aoiDatabase.ActiveFile = fileName;
                    IdGeneratorMgr.Instance.Get(0).Next = 0;
                    IdGeneratorMgr.Instance.Get(1).Next = 0;
                    Start();
                }
             


            }
            catch (Exception ex)
            {
                LogHelper.LogWrite(ex);
            }
        }
    }
}
