/*
 * Base for tasks run against one receiver. Execute returns false unless the receiver is ready;
 * otherwise it marks the receiver working and points its driver at its connection. Executed clears
 * the working flag and, unless the run was cancelled or the receiver is no longer ready, copies
 * the LastState a subclass recorded into the receiver. Adding the task to a queue or removing it
 * also adds it to or removes it from the receiver's task list.
 */
using System;
using PlatformTools;
using DeviceWork;

namespace Obbelix.Software.NarrowbandConfig
{
	abstract class CustomReceiverTask : ITaskRepeatFeature, ITaskQueueFeature, ITaskProgress
	{
		protected readonly ReceiverItem receiver;
		protected const int PRIORITY_IDLE = 0;
		const int PRIORITY_NORMAL = 1;
		protected const int PRIORITY_HIGHEST = 1;
		/// <summary>
		/// Rejects receivers already in the Removed state, since any later WorkState change on them
		/// would throw.
		/// </summary>
		protected CustomReceiverTask(ReceiverItem receiver)
		{
			if (receiver == null)
				throw new ArgumentNullException("receiver");
			if (receiver.WorkState == ReceiverItem.State.Removed)
				throw new InvalidOperationException("disposed");
			this.receiver = receiver;
			Priority = PRIORITY_NORMAL;
		}
		public abstract int IsRepeat();
		protected virtual bool Ready { get { return receiver.Ready; } }
		public string Status { get; protected set; }

		protected ReceiverItem.State LastState { get; set; }
		/// <summary>
		/// Execute resets LastState to Initial, so the receiver's state is only overwritten when
		/// the subclass recorded an outcome during the run.
		/// </summary>
		protected virtual void ExecutedHook(TaskResult result)
		{
			if (LastState != ReceiverItem.State.Initial)
				receiver.WorkState = LastState;
		}

		protected virtual void QueueSwitchHook(bool added)
		{
			if (added)
				DoProgress(0, 0);
		}

		/// <summary>12 - Нет ответа, 192 - Загрузка данных успешна</summary>
		protected virtual bool FillLastStateByQuality(int quality)
		{
			// Only 192 returns true; 12 and every other code return false, e.g. 7 gives Error with
			// 7 shown in the status text.
			switch (quality)
			{
			case 12:
				Status = "Приёмник не отвечает";
				LastState = ReceiverItem.State.Offline;
				break;
			case 192:
				Status = null;
				LastState = ReceiverItem.State.Online;
				return true;
			default:
				Status = string.Format("Ошибка загрузки данных ({0})", quality);
				LastState = ReceiverItem.State.Error;
				break;
			}
			return false;
		}

		/// <summary>
		/// A negative value advances the counter by its magnitude, e.g. DoProgress(-2) after 3
		/// gives 5; a negative maximum keeps the current maximum.
		/// </summary>
		protected void DoProgress(int value, int maximum = -1)
		{
			if (value < 0)
				ProgressCurrent -= value;
			else
				ProgressCurrent = value;
			if (maximum >= 0)
				ProgressMaximum = maximum;
			if (Ready && ProgressNotify != null)
				ProgressNotify(this, new TaskProgressEventArgs(ProgressCurrent, ProgressMaximum));
		}

		public int Priority { get; protected set; }
        public virtual bool Execute()
        {
			Status = null;
			LastState = ReceiverItem.State.Initial;
			if (!Ready)
				return false;
			receiver.Working = true;
            receiver.Driver.ComPort = receiver.Connection;
            return true;
        }

        public void Executed(TaskResult result)
        {
            receiver.Working = false;
			if (Ready && result != TaskResult.Cancelled)
				ExecutedHook(result);
        }

		public event TaskProgressEventHandler ProgressNotify;
		public int ProgressMaximum { get; private set; }
		public int ProgressCurrent { get; private set; }

		void ITaskQueueFeature.QueueAdded(TaskQueue queue)
		{
			receiver.AddTask(this);
			QueueSwitchHook(true);
		}

		void ITaskQueueFeature.QueueRemoved(TaskQueue queue)
		{
			receiver.RemoveTask(this);
			QueueSwitchHook(false);
		}
    }

	abstract class CustomActionReceiverTask : CustomReceiverTask
	{
		protected CustomActionReceiverTask(ReceiverItem receiver) :
			base(receiver)
		{
		}

		/// <summary>
		/// Success (192) maps to Action instead of Online, so the receiver stays in Action after
		/// Executed; other codes use the base mapping.
		/// </summary>
		protected override bool FillLastStateByQuality(int quality)
		{
			if (quality != 192)
				return base.FillLastStateByQuality(quality);
			LastState = ReceiverItem.State.Action;
			Status = null;
			return true;
		}

		public override bool Execute()
		{
			if (!base.Execute())
				return false;
			receiver.WorkState = ReceiverItem.State.Action;
			return true;
		}
	}
}
