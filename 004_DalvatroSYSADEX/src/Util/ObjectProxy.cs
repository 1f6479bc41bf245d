/*
 * Wraps one object, often a COM object created from a ProgID, and calls its members late-bound
 * through Type.InvokeMember. A call can be made in one step with Invoke(name, args) and the
 * property methods. It can also be staged: BeginInvoke fixes the method and argument count, Add
 * fills the slots in order, Invoke() makes the call and copies by-reference results back, the
 * indexer reads them by name, and EndInvoke clears the state. One-dimensional array arguments are
 * rebuilt to start at LowerBound, and Dispose releases the COM object only when Owned is set.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Dalvatro.SYSADEX.Util
{
    public class ObjectProxy : IDisposable
    {
        private Object ioObject;
        private String isMethodName = null;
        /// <summary>
        /// Index of the next ioParams slot that Add fills; BeginInvoke resets it to zero.
        /// </summary>
        private int iiCount;
        private int iiLowerBound = 0;
        private ParamInfo[] ioParams;
        private bool ibOwned = false;

        public ObjectProxy()
        {
            ioObject = null;
        }

        public ObjectProxy(bool abOwned)
        {
            ioObject = null;
            ibOwned = abOwned;
        }

        public ObjectProxy(String asProgId, bool abOwned)
        {
            // The true flag makes an unknown ProgID throw instead of returning null.
            Type loType = Type.GetTypeFromProgID(asProgId, true);
            Object = Activator.CreateInstance(loType);
            ibOwned = abOwned;
        }

        public ObjectProxy(Object aoObject, bool abOwned)
        {
            Object = aoObject;
            ibOwned = abOwned;
        }

        public Object Object
        {
            get { return ioObject; }
            set { ioObject = value; }
        }

        public bool Owned
        {
            get { return ibOwned; }
            set { ibOwned = value; }
        }

        public int LowerBound
        {
            get { return iiLowerBound; }
            set
            {
                if (value < 0)
                    throw new Exception("O valor de LowerBound não pode ser menor do que zero.");
                iiLowerBound = value;
            }
        }

        public Object this[String asName]
        {
            get { return GetParamInfo(asName).Value; }
            // Setting always appends a new argument through Add rather than changing an existing
            // one, so it uses up one of the slots reserved by BeginInvoke.
            set { Add(asName, value, false); }
        }

        /// <summary>
        /// Exactly ParamCount Add calls fit, and one more throws IndexOutOfRangeException. Slots
        /// left unfilled keep default ParamInfo values and are passed as null, by value.
        /// </summary>
        public void BeginInvoke(String asMethod, int ParamCount)
        {
            isMethodName = asMethod;
            iiCount = 0;
            ioParams = new ParamInfo[ParamCount];
        }

        public void EndInvoke()
        {
            ioParams = null;
            isMethodName = null;
        }

        public void Add(String asName, Object aoValue)
        {
            Add(asName, aoValue, false);
        }

        public void Add(String asName, Object aoValue, Boolean abByRef)
        {
            CheckInvoke();
            // Arguments keep the order they were added in, which is their position in the call.
            ioParams[iiCount++] = new ParamInfo(asName, aoValue, abByRef);
        }

        public Object GetProperty(String asName)
        {
            Type objType = ioObject.GetType();
            return objType.InvokeMember(asName, BindingFlags.GetProperty, null, ioObject, null);
        }

        public Object GetProperty(String asName, params Object[] aoParams)
        {
            Type objType = ioObject.GetType();
            return objType.InvokeMember(asName, BindingFlags.GetProperty, null, ioObject, aoParams);
        }

        public void SetProperty(String asName, params Object[] aoParams)
        {
            Type objType = ioObject.GetType();
            objType.InvokeMember(asName, BindingFlags.SetProperty, null, ioObject, aoParams);
        }

        public Object Invoke()
        {
            CheckInvoke();
            Object[] locParams;
            ParameterModifier[] loMods;
            Type objType;
            object loResult;
            // After BeginInvoke(name, 0), nothing is staged, so null arguments and no modifiers
            // are passed.
            if (ioParams != null && ioParams.Length > 0)
            {
                locParams = new Object[ioParams.Length];
                loMods = new ParameterModifier[1];
                loMods[0] = new ParameterModifier(ioParams.Length);
                for (int i = 0; i < ioParams.Length; i++)
                {
                    // Marks the position as by-reference, so InvokeMember writes the callee's
                    // value back into locParams[i].
                    loMods[0][i] = ioParams[i].ByRef;

                    if (ioParams[i].Value is Array)
                        locParams[i] = ProcessArray((Array)ioParams[i].Value);
                    else
                        locParams[i] = ioParams[i].Value;
                }
            }
            else
            {
                locParams = null;
                loMods = null;
            }

            objType = ioObject.GetType();
            loResult = objType.InvokeMember(isMethodName, BindingFlags.InvokeMethod, null, ioObject, locParams, loMods, null, null);

            // Copies by-reference results back into the staged slots, where the indexer can read
            // them until EndInvoke.
            for (int i = 0; i < ioParams.Length; i++)
                if (ioParams[i].ByRef)
                    ioParams[i].Value = locParams[i];


            return loResult;
        }

        public Object Invoke(string asMethodName)
        {
            return Invoke(asMethodName, null);
        }

        /// <summary>
        /// Arguments go by value only, and a null array calls the member with no arguments.
        /// </summary>
        public Object Invoke(string asMethodName, params Object[] aoValues)
        {
            Object[] locParams = null;

            if (aoValues != null)
            {
                locParams = new Object[aoValues.Length];

                for (int i = 0; i < aoValues.Length; i++)
                    if (aoValues[i] is Array)
                        locParams[i] = ProcessArray((Array)aoValues[i]);
                    else
                        locParams[i] = aoValues[i];
            }

            Type objType = ioObject.GetType();
            return objType.InvokeMember(asMethodName, BindingFlags.InvokeMethod, null, ioObject, locParams);
        }

        /// <summary>
        /// Only a one-dimensional array is copied, and only when LowerBound is above zero; the copy
        /// has the same element type and starts at that index. Example: with LowerBound 1, the
        /// array {7, 8} becomes one indexed 1..2. Other arrays are passed as they are.
        /// </summary>
        protected Array ProcessArray(Array aoValues)
        {
            if ((aoValues.Rank == 1) && (iiLowerBound > 0))
            {
                Array locTo = Array.CreateInstance(aoValues.GetType().GetElementType(), new int[] { aoValues.Length }, new int[] { iiLowerBound });
                Array.Copy(aoValues, locTo, aoValues.Length);
                return locTo;
            }
            else
                return aoValues;
        }

        /// <summary>
        /// Returns the first slot with the name; foreach yields copies of the struct, which suits
        /// reading only.
        /// </summary>
        private ParamInfo GetParamInfo(String asName)
        {
            CheckInvoke();
            if (ioParams == null)
                throw new Exception("No parameter found.");

            foreach (ParamInfo loParam in ioParams)
                if (loParam.Name == asName)
                    return loParam;

            throw new Exception("Parameter \"" + asName + "\" not found.");
        }

        private void CheckInvoke()
        {
            if (isMethodName == null)
                throw new Exception("BeginInvoke must be the first method to be called.");
        }

        #region IDisposable Members

        public void Dispose()
        {
            try
            {
                if (ibOwned)
                    Marshal.ReleaseComObject(ioObject);
            }
            catch
            {
                // Apenas ignoro qualquer tipo de erro que ocorra nessa chamada com o objetivo de não travar algum processo
            }
        }
        #endregion
    }
}
