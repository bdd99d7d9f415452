/*
 * Turns a managed array descriptor into one unmanaged block: the packed descriptor comes first and
 * its bound records follow. The descriptor overload copies the fields and bounds into marshal
 * structs. It then hands them to the struct overload, which allocates the block and writes into
 * it. The caller owns the returned pointer and releases it through CleanUpNativeData.
 */
using System.Runtime.InteropServices;

namespace FirebirdSql.Data.Client.Common
{
    class ArrayDescMarshaler
    {
        #region Singleton

        private static readonly ArrayDescMarshaler instance = new ArrayDescMarshaler();

        public static ArrayDescMarshaler Instance
        {
            get { return instance; }
        }

        private ArrayDescMarshaler()
        {
        }
        #endregion

        #region Methods

        /// <summary>
        /// Destroys the structures in the block before freeing it with FreeHGlobal. Setting the
        /// caller's variable to zero turns a repeated call into a no-op.
        /// </summary>
        public void CleanUpNativeData(ref System.IntPtr pNativeData)
        {
            if (pNativeData != System.IntPtr.Zero)
            {
                Marshal.DestroyStructure(pNativeData, typeof(ArrayDescMarshal));
                for (int i = 0; i < 16; i++)
                {
                    Marshal.DestroyStructure(
                        (System.IntPtr)(pNativeData.ToInt64() + ArrayDescMarshal.ComputeLength(i)), typeof(ArrayBoundMarshal));
                }
                Marshal.FreeHGlobal(pNativeData);
                pNativeData = System.IntPtr.Zero;
            }
        }

        public System.IntPtr MarshalManagedToNative(FirebirdSql.Data.Common.ArrayDesc descriptor)
        {
            ArrayDescMarshal arrayDesc = new ArrayDescMarshal();
            arrayDesc.DataType = descriptor.DataType;
            arrayDesc.Scale = (byte)descriptor.Scale;
            arrayDesc.Length = descriptor.Length;
            arrayDesc.FieldName = descriptor.FieldName;
            arrayDesc.RelationName = descriptor.RelationName;
            arrayDesc.Dimensions = descriptor.Dimensions;
            arrayDesc.Flags = descriptor.Flags;

            // Only the first Dimensions entries get values; any later entries keep zero bounds.
            ArrayBoundMarshal[] arrayBounds = new ArrayBoundMarshal[descriptor.Bounds.Length];
            for (int i = 0; i < descriptor.Dimensions; i++)
            {
                arrayBounds[i].LowerBound = (short)descriptor.Bounds[i].LowerBound;
                arrayBounds[i].UpperBound = (short)descriptor.Bounds[i].UpperBound;
            }

            return this.MarshalManagedToNative(arrayDesc, arrayBounds);
        }

        public System.IntPtr MarshalManagedToNative(ArrayDescMarshal arrayDesc, ArrayBoundMarshal[] arrayBounds)
        {
            // Bound i is written at ComputeLength(i), just past the descriptor and the i bounds
            // before it, so ComputeLength(count) covers the whole block.
            int length = ArrayDescMarshal.ComputeLength(arrayBounds.Length);
            System.IntPtr pNativeData = Marshal.AllocHGlobal(length);
            Marshal.StructureToPtr(arrayDesc, pNativeData, true);

            for (int i = 0; i < arrayBounds.Length; i++)
            {
                Marshal.StructureToPtr(arrayBounds[i], (System.IntPtr)(pNativeData.ToInt64() + ArrayDescMarshal.ComputeLength(i)), true);
            }

            return pNativeData;
        }

        #endregion
    }
}
