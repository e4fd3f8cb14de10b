/*
 * Declares the Excel border and Office tri-state types that the program calls into through COM,
 * with no implementation of its own. Calls to Border and Borders go through IDispatch, and each
 * member is bound by its DispId rather than by its name. Borders sets Weight on every edge at once
 * and hands out one Border per XlBordersIndex. The TypeIdentifier attributes let these local
 * declarations be matched to the Office types by GUID and name.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    [ComImport]
    [TypeIdentifier]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("00020854-0000-0000-C000-000000000046")]
    public interface Border
    {
        /// <summary>
        /// Weight is marshaled as a VARIANT, so a boxed number or enum can be passed. The COM
        /// server checks the value, not the compiler.
        /// </summary>
        [DispId(120)]
        object Weight
        {
            [MethodImpl(MethodImplOptions.InternalCall | MethodImplOptions.PreserveSig)]
            [DispId(120)]
            [return: MarshalAs(UnmanagedType.Struct)]
            get;

            [MethodImpl(MethodImplOptions.InternalCall | MethodImplOptions.PreserveSig)]
            [DispId(120)]
            [param: In]
            [param: MarshalAs(UnmanagedType.Struct)]
            set;
        }
    }

    [ComImport]
    [TypeIdentifier]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("00020855-0000-0000-C000-000000000046")]
    public interface Borders : System.Collections.IEnumerable
    {
        [DispId(120)]
        object Weight
        {
            [MethodImpl(MethodImplOptions.InternalCall | MethodImplOptions.PreserveSig)]
            [DispId(120)]
            [return: MarshalAs(UnmanagedType.Struct)]
            get;

            [MethodImpl(MethodImplOptions.InternalCall | MethodImplOptions.PreserveSig)]
            [DispId(120)]
            [param: In]
            [param: MarshalAs(UnmanagedType.Struct)]
            set;
        }

        /// <summary>
        /// DispId 0 makes this indexer the default member. IndexerName gives it the name _Default,
        /// and the XlBordersIndex argument picks the edge.
        /// </summary>
        [IndexerName("_Default")]
        [DispId(0)]
        Border this[[In] XlBordersIndex Index]
        {
            [MethodImpl(MethodImplOptions.InternalCall | MethodImplOptions.PreserveSig)]
            [DispId(0)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }
}
namespace Microsoft.Office.Core
{
    [TypeIdentifier("2df8d04c-5bfa-101b-bde5-00aa0044de52", "Microsoft.Office.Core.MsoTriState")]
    public enum MsoTriState
    {
        /// <summary>
        /// True is -1, as in VARIANT_BOOL, so a test against msoCTrue (1) alone misses it.
        /// </summary>
        msoTrue = -1, // 0xFFFFFFFF
        msoFalse = 0,
        msoCTrue = 1,
        msoTriStateToggle = -3, // 0xFFFFFFFD
        msoTriStateMixed = -2, // 0xFFFFFFFE
    }
}
