/*
 * A cooperative coroutine scheduler that steps any number of IEnumerator routines from Update,
 * spending up to a time slice per call and following nested enumerators. CoRoutineState holds each
 * routine's iterator, its last return value, a one-step exception handler, a trace of nested names
 * and a list of held lock names. Current points at the routine being stepped, so ReturnVal, Catch
 * and LogIfExceptionError only refer to the right routine while that routine is being advanced.
 * Exceptions thrown or yielded by a routine become its ReturnValue instead of escaping Update.
 */
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Text;
using UnityEngine;
using System;

public class CoRoutinePro
{
    public List<CoRoutineState> CoRoutines = new List<CoRoutineState>();
    // Stuff for making good debug messages and detecting exceptions.
    public CoRoutineState Current;
    public float Elapsed;
    public object ReturnVal {
        get { return Current.ReturnValue; }
        set { Current.ReturnValue = value; }
    }
    public Func<Exception, object> Catch {
        get { return Current.Catch; }
        set { Current.Catch = value; }
    }
    /// <summary>
    /// Uses unscaled real time, so the wait ignores Time.timeScale; yield this from a routine and
    /// Process steps it as a nested enumerator until it ends.
    /// </summary>
    public static IEnumerator WaitForSeconds( float _seconds)
    {
        float Elapsed = Time.realtimeSinceStartup;
        while (Time.realtimeSinceStartup - Elapsed < _seconds)
            yield return null;
    }
    public int IsBusy()
    {
        return CoRoutines.Count;
    }
    bool StopCoRoutine(IEnumerator _Routine)
    {
        for (int i = 0; i < CoRoutines.Count; i++)
        {
            if (CoRoutines[i].Itor == _Routine)
            {
                CoRoutines.RemoveAt(i);
                return true;
            }
        }
        return false;
    }
    public int StopAll()
    {
        int ret = CoRoutines.Count;
        CoRoutines.Clear();
        return ret;
    }
    /// <summary>
    /// Advances one iterator a single step and records its result in Current: a thrown exception
    /// ends that iterator and stores either the handler's result or the exception itself, and a
    /// yielded non-enumerator value becomes ReturnValue. Catch is cleared on every path, so a
    /// handler set inside a step covers only that step.
    /// </summary>
    public bool MoveNext(IEnumerator _Itor)
    {
        bool Alive = false;
        try
        {
            Alive = _Itor.MoveNext();
        }
        catch (Exception e)
        {
            if (Current.Catch != null)
            {
                try
                {
                    Current.ReturnValue = Current.Catch(e);
                }
                catch (Exception _e)
                {
                    Debug.Log("Catch handler fault " + _e);
                }
            }
            else
            {
                Current.ReturnValue = e;
            }
            Current.Catch = null;
            return Alive;
        }

        // A yielded Exception does not end the routine; Alive keeps the MoveNext result.
        if (_Itor.Current is Exception)
        {
            Debug.Log("Firing off passed catch " + CoRoutineState.GetItorName(_Itor));
            try
            {
                // With no handler, the exception itself becomes the return value, as above.
                Current.ReturnValue = Current.Catch != null ? Current.Catch(_Itor.Current as Exception) : _Itor.Current;
            }
            catch (Exception e)
            {
                Debug.Log("Catch handler Fault " + e);
            }

            Current.Catch = null;
            return Alive;
        }
        // Yielded enumerators are not return values; Process descends into them on the next step.
        if (!(_Itor.Current is IEnumerator))
            Current.ReturnValue = _Itor.Current;
        Current.Catch = null;
        return Alive;
    }

    /// <summary>
    /// Recursively steps the deepest yielded enumerator first, adding each nested name to
    /// CallStack. When a child finishes, the parent is advanced in the same call, so it can read
    /// the child's ReturnVal at once.
    /// </summary>
    public bool Process(IEnumerator _Itor)
    {
        bool Alive = false;
        if (_Itor != null)
        {
            if (_Itor.Current as IEnumerator != null)
            {
                Current.CallStack.Add(CoRoutinePro.CoRoutineState.GetItorName(_Itor.Current as IEnumerator));
                Alive = Process(_Itor.Current as IEnumerator);
                if (!Alive)
                    Alive = MoveNext(_Itor);
            }
            else
                Alive = MoveNext(_Itor);
        }
        return Alive;
    }
    /// <summary>
    /// Keeps passing over every routine, removing each one whose Process returns false, until the
    /// TimeSlice of the last stepped routine has elapsed. With the default 0.025, a single call
    /// keeps stepping for about 25 ms of real time.
    /// </summary>
    public void Update()
    {
        Elapsed = Time.realtimeSinceStartup;
        int ii;
        do
        {
            for (ii = 0; ii < CoRoutines.Count;)
            {
                Current = CoRoutines[ii];
                // The trace is rebuilt on every step so it shows only the current nesting path.
                Current.CallStack.Clear();
                Current.CallStack.Add(Current.Name);
                Current.CallStack.Add(CoRoutineState.GetItorName(Current.Itor));
                Current.Catch = null;
                if (!Process(Current.Itor))
                    CoRoutines.RemoveAt(ii);
                else
                    ++ii;
            }
            if (CoRoutines.Count == 0)
            {
                CoRoutines.Clear();
                return;
            }
        } while (Time.realtimeSinceStartup - Elapsed < ((Current != null) ? Current.TimeSlice : 0.001f));
    }
    /// <summary>
    /// Elapsed is reset only when the list is empty; otherwise the new routine joins the running
    /// slice.
    /// </summary>
    public void StartCoRoutine(IEnumerator _CoRoutine,string _Name=null, float _TimeSlice=0.025f,bool _UseEditor=true)
    {
        if (CoRoutines.Count == 0)
        {
            Elapsed = Time.realtimeSinceStartup;
            if (_UseEditor)
            {
            }
        }
        CoRoutines.Add(new CoRoutineState(_Name, _CoRoutine, _TimeSlice));
    }

    /// <summary>
    /// Reads the current routine's ReturnVal and call trace, so call it right after a nested
    /// routine finishes.
    /// </summary>
    public bool LogIfExceptionError(string _Message="")
    {
        if (ReturnVal is Exception)
        {
            System.Exception e = (Exception)ReturnVal;
            Debug.Log("Exception " + e.Message + " " + _Message);
            System.Text.StringBuilder s = new System.Text.StringBuilder();
            s.Append("CallStack");
            foreach (string t in Current.CallStack)
            {
                s.Append(" \\ ");
                s.Append(t);
            }
            Debug.Log(s);
            return true;
        }
        return false;
    }

    public class CoRoutineState
    {
        public string Name;
        public IEnumerator Itor;
        public System.Object ReturnValue;
        public Func<Exception, object> Catch;
        public List<string> CallStack = new List<string>();
        public List<string> LockList = new List<string>();
        public float TimeSlice = 0.025f;
        /// <summary>
        /// A null name defaults to a backslash followed by the iterator's name.
        /// </summary>
        public CoRoutineState(string _Name, IEnumerator _Itor, float _TimeSlice = 0.025f)
        {
            Itor = _Itor;
            Name = _Name ?? "\\" + GetItorName(Itor);
            TimeSlice = _TimeSlice;
        }
        /// <summary>
        /// Polls once per step until this state can take the lock; a negative wait means wait
        /// forever, and a timeout throws, which MoveNext turns into the ReturnValue.
        /// </summary>
        public IEnumerator Lock(string _LockName, float _WaitTime=5f)
        {
            float Elapsed = Time.realtimeSinceStartup;
            do
            {
                if (TryOwn(_LockName))
                    yield break;
                yield return null;

            } while (_WaitTime<0 || Time.realtimeSinceStartup - Elapsed < _WaitTime);
            throw new System.Exception("Lock Timeout on " + _LockName);
        }
        /// <summary>
        /// Returns true only when the name was not yet held and has now been added.
        /// </summary>
        public bool TryOwn(string _Owner)
        {
            bool Ret = IsOwned(_Owner);
            if (!Ret)
                LockList.Add(_Owner);
            return !Ret;
        }
        public bool IsOwned(string _Owner)
        {
            return LockList.FindIndex(item => item == _Owner)>=0;
        }
        public bool Release(string _Owner)
        {
            return LockList.Remove(_Owner);
        }
        public void Release()
        {
            LockList.Clear();
        }
        /// <summary>
        /// Returns the text between the first '&lt;' and the first '&gt;' of the type name, e.g.
        /// "Outer+&lt;Run&gt;d__3" gives "Run". If neither character is present, Substring gets a
        /// negative length, the error is logged and the full type name is returned.
        /// </summary>
        public static string GetItorName(IEnumerator _Itor)
        {
            string p = null;
            try
            {
                p = _Itor.GetType().ToString();
                int f1 = p.IndexOf('<');
                int f2 = p.IndexOf('>');
                return p.Substring(f1 + 1, f2 - f1 - 1);
            }
            catch (System.Exception e)
            {
                Debug.Log("Error " + e.Message);
            }
            return p;
        }

        private void DumpReturnVal(object _ReturnValue)
        {
            try
            {
                if (_ReturnValue == null)
                {
                    Debug.Log(Name);
                }
                else if (_ReturnValue is System.Exception)
                {
                    System.Exception ee = _ReturnValue as System.Exception;
                    Debug.Log(Name + "[Exception: " + ee.Message + "]");
                }
                else
                {
                    // Drops everything up to the first '+', so a nested type name keeps only its
                    // inner part.
                    string ss = _ReturnValue.ToString();
                    int f1 = ss.IndexOf('+');
                    ss = ss.Substring(f1 + 1);
                    Debug.Log(Name + " Returned: " + ss);
                }
            }
            catch (System.Exception e)
            {
                Debug.Log("Crashed dumping return value: " + e.Message);
            }
        }

        public void DumpCallStack()
        {
            System.Text.StringBuilder s = new System.Text.StringBuilder();
            s.Append(Name);
            foreach (string t in CallStack)
            {
                s.Append("\\" + t);
            }
            Debug.Log("CALL STACK " + s);
        }
    }
}
