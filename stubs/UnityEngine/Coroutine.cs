// Stands in for the Unity engine: coroutines and the things they yield (WaitForSeconds, WaitForEndOfFrame, AsyncOperation).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Base of what a coroutine may yield.</summary>
    public class YieldInstruction
    {
    }

    /// <summary>Resumes a coroutine once the given seconds of game time have passed.</summary>
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float mSeconds;

        public WaitForSeconds(float seconds)
        {
            mSeconds = seconds;
        }
    }

    /// <summary>Resumes a coroutine at the end of the frame, after LateUpdate.</summary>
    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    /// <summary>An operation that finishes later; a coroutine yielding it waits for isDone.</summary>
    public class AsyncOperation : YieldInstruction
    {
        internal volatile bool mDone;

        public bool isDone
        {
            get { return mDone; }
        }

        public float progress
        {
            get { return mDone ? 1f : 0f; }
        }

        internal void Finish()
        {
            mDone = true;
        }
    }

    /// <summary>A running coroutine: a stack of IEnumerators and what the top one waits for.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour mOwner;
        internal readonly IEnumerator mRoot;
        internal string mMethodName;
        internal bool mDone;
        readonly Stack<IEnumerator> mStack = new Stack<IEnumerator>();
        int mResumeFrame;
        float mWakeTime = -1f;
        bool mEndOfFrame;
        Coroutine mWaitFor;
        AsyncOperation mWaitOp;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            mOwner = owner;
            mRoot = routine;
            mStack.Push(routine);
        }

        internal void Stop()
        {
            mDone = true;
            EngineLoop.sCoroutines.Remove(this);
        }

        /// <summary>True when what the coroutine waits for is there (end-of-frame waits only in that phase).</summary>
        internal bool Ready(bool endOfFrame)
        {
            if (mDone)
            {
                return false;
            }
            if (mEndOfFrame)
            {
                return endOfFrame;
            }
            if (endOfFrame)
            {
                return false;
            }
            if (mWaitFor != null)
            {
                return mWaitFor.mDone;
            }
            if (mWaitOp != null)
            {
                return mWaitOp.isDone;
            }
            if (mWakeTime >= 0f)
            {
                return Time.time >= mWakeTime;
            }
            return Time.frameCount >= mResumeFrame;
        }

        /// <summary>Runs the coroutine to its next yield.</summary>
        internal void Advance()
        {
            mEndOfFrame = false;
            mWaitFor = null;
            mWaitOp = null;
            mWakeTime = -1f;
            while (mStack.Count > 0)
            {
                IEnumerator top = mStack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Stop();
                    return;
                }
                if (mDone)
                {
                    return;
                }
                if (!moved)
                {
                    mStack.Pop();
                    continue;
                }
                object y = top.Current;
                IEnumerator nested = y as IEnumerator;
                if (nested != null)
                {
                    mStack.Push(nested);
                    continue;
                }
                WaitForSeconds wait = y as WaitForSeconds;
                if (wait != null)
                {
                    mWakeTime = Time.time + wait.mSeconds;
                }
                else if (y is WaitForEndOfFrame)
                {
                    mEndOfFrame = true;
                }
                else if (y is Coroutine)
                {
                    mWaitFor = (Coroutine)y;
                }
                else if (y is AsyncOperation)
                {
                    mWaitOp = (AsyncOperation)y;
                }
                else
                {
                    mResumeFrame = Time.frameCount + 1;
                }
                return;
            }
            Stop();
        }
    }
}
