/*
 * Counts elapsed hours, minutes and seconds by adding a fixed fraction of a second, scaled by
 * _Rate, on each UpdateTime call while running. In background mode a 1 ms System.Timers.Timer
 * drives those calls from a pool thread, replaying one UpdateTime per real millisecond measured by
 * a stopwatch. Otherwise the owner must call UpdateTime itself at the step that _AddSpend assumes.
 * Resets and the background tick loop share one lock.
 */
using System.Threading;

    //计时器
    public class ClockTimer
    {
        //后台计时器  用System.Timers.Timer定时tick  关闭时停止
        public System.Timers.Timer _Timer;

        //是否计时
        public bool _IsTime ;
        //是否调试
        public bool _IsDebug;
        //是否是后台计时器
        public bool _IsBackTime ;
        //倍率
        public int _Rate = 1;

        //累计时间
        public float _TimeSpend;
        //增加时间
        public float _AddSpend = 0.02f;

        //用时
        public int _Hour ;
        public int _Minute;
        public int _Second;

        //计数
        public int _Count;

        //后台计时器已走过的毫秒（系统定时器的触发间隔比1毫秒粗，按真实流逝的毫秒补足）
        private readonly System.Diagnostics.Stopwatch _Watch = System.Diagnostics.Stopwatch.StartNew();
        /// <summary>
        /// Milliseconds already replayed by OnTimedEvent. It only grows, and it still advances
        /// while paused, so paused time is never caught up later.
        /// </summary>
        private long _Ticked;
        private readonly object _Lock = new object();

        //构造
        public ClockTimer(bool isBack)
        {
            ReSetTime();
            _Rate = 1;
            if (isBack)
            {
                _Timer = new System.Timers.Timer(1);
                _Timer.Elapsed += OnTimedEvent;
                _Timer.AutoReset = true;
                _Timer.Enabled = (true);
                _Timer.Start();

                // At _Rate 1, the 1000 calls per real second of 0.001 each add up to about one
                // counted second.
                _AddSpend = 0.001F;
            }
            else
            {
                // Each call adds 0.02, so 50 calls count one second.
                _AddSpend = 0.02F;
            }
            _IsBackTime = isBack;
        }
        //构造
        public ClockTimer(bool isBack,float spend)
        {
            ReSetTime();
            _Rate = 1;
            _AddSpend = spend;
            if (isBack)
            {
                _Timer = new System.Timers.Timer(1);
                _Timer.Elapsed += OnTimedEvent;
                _Timer.AutoReset = true;
                _Timer.Enabled = (true);
                _Timer.Start();
            }  
            _IsBackTime = isBack;
        }
        //开始计时器方法
        public void StartTime()
        {
            _IsTime = true;
        }

        //暂停计时器方法
        public void PauseTime()
        {
            _IsTime = false;
        }

        public  void DestoryTime()
        {
            _IsTime = false;
            if(_Timer!=null)
                _Timer.Stop();
        }

        //重置时间并暂停
        public void RePauseTime()
        {
            _IsTime = false;
            ReSetTime();
        }

        //重开时间计时
        public void ReStartTime()
        {
            _IsTime = false;
            ReSetTime();
            _IsTime = true;
        }

        //重置时间
        public void ReSetTime()
        {
            lock (_Lock)
            {
                _Hour = 0;
                _Minute = 0;
                _Second = 0;
                _TimeSpend = 0;
                _Count = 0;
            }
        }
        
        //计时事件
        private void OnTimedEvent(object sender, System.Timers.ElapsedEventArgs e)
        {
            // If the stopwatch reads 37 ms and _Ticked is 22, UpdateTime runs 15 times under the
            // lock, so a reset cannot land midway through the batch.
            if(_IsBackTime)
                lock (_Lock)
                    for (; _Ticked < _Watch.ElapsedMilliseconds; _Ticked++)
                        UpdateTime();
        }
        
        //更新时间
        public void UpdateTime()
        {
            if (_IsTime)
            {
                // Only one second is carried per call and the remainder is kept. For example,
                // _TimeSpend 0.98 plus 0.02 × 2 gives 1.02, which becomes one second with 0.02
                // left over. _Count is the total number of seconds since the last reset.
                _TimeSpend += _AddSpend * _Rate;
                if (_TimeSpend >= 1)
                {
                    _TimeSpend -= 1;
                    _Second += 1;
                    _Count += 1;

                    // Seconds roll into minutes and minutes into hours; hours grow without bound.
                    if (_Second >= 60)
                    {
                        _Minute += 1;
                        _Second -= 60;
                    }

                    if (_Minute >= 60)
                    {
                        _Hour += 1;
                        _Minute -= 60;
                    }

                    if (_IsDebug)
                        SystemHelp._Instance.DebugLog(_Count + " ; " + _Hour + ":" + _Minute + ":" + _Second + ":" +
                                                      _TimeSpend);
                }
            }
        }
    }
