/*
 * Models one receiver device and its lifecycle: a driver whose address starts unset, a Used flag,
 * a WorkState, and a Working flag with a stopwatch timing the current run, plus the list of tasks
 * queued against it. The mutable fields are guarded by locking on the instance, and Changed is
 * called after the lock is released whenever the state, the working flag or the task list actually
 * changes. Clearing Used or losing the connection drops the state back to Initial, which also
 * stops Working; Remove ends in the Removed state, after which any further state change throws.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PulsarWork;
using SerialObbelix;
using System.Diagnostics;

namespace Obbelix.Software.NarrowbandConfig
{
    abstract class ReceiverItem
    {
        protected ReceiverItem()
        {
            workingTime = new Stopwatch();
            
            tasks = new List<CustomReceiverTask>();
            // uint.MaxValue marks the address as unset; DriverInitialized tests for it.
            Driver = new NarrowbandReceiver() {
                AddressRaw = uint.MaxValue
            };
        }
        public abstract IConnectorSerial Connection { get; }

        public NarrowbandReceiver Driver { get; private set; }
        /// <summary>Определяет, инициализированоли серийный номер (в прибор были записаны данные о нём)</summary>
        public bool DriverInitialized { get { return Driver.AddressRaw != uint.MaxValue; } }

        bool used;
        bool working;
        State workState;
        readonly Stopwatch workingTime;
        public State WorkState
        {
            get 
            {
                lock (this) return workState;
            }
            set 
            {
                lock (this)
                {
                    // Repeated values return early without Changed; once Removed, every different
                    // value throws, so Removed is final.
                    if (workState == value) return;
                    if (workState == State.Removed) throw new InvalidOperationException("disposed");
                    switch (value)
                    {
                    // Returning to Initial also stops the working flag and its timer, which raises
                    // its own Changed.
                    case State.Initial:
                        Working = false;
                        break;
                    }
                    workState = value;
                }
                Changed();
            }
        }
        public bool Working 
        { 
            get 
            {
                lock (this) return working;
            }
            set 
            {
                lock (this)
                {
                    if (working == value) return;
                    // Restart zeroes the timer on each new run, so WorkingTime covers only the
                    // latest run, or the finished run once stopped.
                    if (value) workingTime.Restart(); else workingTime.Stop();
                    working = value;
                }
                Changed();
            } 
        }

        public TimeSpan WorkingTime
        {
            get
            {
                lock (this) return workingTime.Elapsed;
            }
        }

        public bool Used 
        { 
            get
            {
                lock (this) return used;
            }
            set 
            {
                lock (this) 
                {
                    if (used == value) return;
                    used = value;
                } 
                // Turning Used off resets the state, so a later reuse starts from Initial.
                if(!value && WorkState != State.Removed)
                    WorkState = State.Initial; 
            } 
        }
        protected abstract void Changed();
        /// <summary>
        /// Reading Ready has a side effect: a lost connection resets the state to Initial unless
        /// the receiver is removed.
        /// </summary>
        public virtual bool Ready 
        { 
            get 
            {
                bool conn = Connection.Connected;
                if (!conn && WorkState != State.Removed)
                    WorkState = State.Initial;
                return DriverInitialized && conn && Used; 
            } 
        }

        protected void Remove()
        {
            // Used goes false first, which resets the state to Initial and stops Working, before
            // the final Removed state blocks further changes.
            Used = false;
            WorkState = State.Removed;
        }

        readonly List<CustomReceiverTask> tasks;
        public IList<CustomReceiverTask> Tasks { get { 
            lock (this) return tasks.AsReadOnly();
        } }

        public enum State
        {
            /// <summary>Программное состояние - новый приёмник или приёмник ещё не проверялся</summary>
            Initial, 
            /// <summary>Приёмник не отвечает</summary>
            Offline, 
            /// <summary>Приёмник отвечает и работает штатно</summary>
            Online, 
            /// <summary>Приёмник отвечает, но написывает ошибки</summary>
            Error, 
            /// <summary>Приёмник работает с настройками</summary>
            Action, 
            /// <summary>Программное состояние - приёмник удалён из списка</summary>
            Removed
        }
        public CustomReceiverTask TopTask
        {
            get { 
                // Firmware tasks take precedence over search tasks; the result is null when
                // neither is queued.
                return TaskByType<FirmvareReceiverTask>() ?? TaskByType<SearchReceiverTask>();
            }
        }
        public int TaskCount
        {
            get { lock (this) return tasks.Count; }
        }
        public void AddTask(CustomReceiverTask task)
        {
            if (task == null)
                throw new ArgumentNullException("task");
            lock (this)
            {
                // Each task can be in the list at most once; a second add throws.
                if (tasks.Contains(task))
                    throw new ArgumentException("task already added");
                tasks.Add(task);
            }
            Changed();
        }
        public void RemoveTask(CustomReceiverTask task)
        {
            if (task == null)
                throw new ArgumentNullException("task");
            int i;
            lock (this)
            {
                i = tasks.IndexOf(task);
                if (i < 0)
                    throw new ArgumentException("task not found");
                tasks.RemoveAt(i);
            }
            Changed();
        }
        public T TaskByType<T>() where T : CustomReceiverTask
        {
            Type t = typeof(T);
            lock (this)
            {
                return (T)tasks.FirstOrDefault(a => a.GetType().IsAssignableFrom(t));
            }
        }
    }
}
