/*
 * Declares a managed view of part of Word's COM document interface, so code can read the document
 * name, get or set its page setup, take a text range, save with SaveAs2 and close it. No member
 * has a managed body: the runtime forwards each call to the Word object behind the interface. A
 * caller gets an instance from Word and works through these members. The optional VARIANT
 * arguments let a call pass just the values it needs.
 */
using System;

namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// ComImport marks this as an existing COM interface, and the Guid is its interface identifier.
    /// TypeIdentifier lets the runtime treat this declaration and another with the same identity as
    /// one type, so instances can move between assemblies. DefaultMember makes Name the default
    /// member, which matches its dispatch id 0.
    /// </summary>
    [System.Runtime.InteropServices.ComImport]
    [System.Runtime.InteropServices.TypeIdentifier]
    [System.Runtime.InteropServices.Guid("0002096B-0000-0000-C000-000000000046")]
    [System.Reflection.DefaultMember("Name")]
    public interface _Document
    {
        /// <summary>
        /// Dispatch id 0 is the COM default property, and the BSTR the call returns is converted to
        /// a managed string.
        /// </summary>
        [System.Runtime.InteropServices.DispId(0)]
        string Name { [System.Runtime.InteropServices.DispId(0), System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)] [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] get; }
        /// <summary>
        /// Both accessors pass the PageSetup as a COM interface pointer rather than copying its
        /// data, so changes made through the returned object act on this document.
        /// </summary>
        [System.Runtime.InteropServices.DispId(1101)]
        PageSetup PageSetup { [System.Runtime.InteropServices.DispId(1101), System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)] [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] get; [System.Runtime.InteropServices.DispId(1101), System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)] [param: System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] set; }
        /// <summary>
        /// Each argument is a VARIANT passed by reference and marked Optional, so a C# caller may
        /// leave any of them out and the missing marker is sent in its place. The In marking keeps
        /// the marshaler from copying values back into the caller's variables.
        /// </summary>
        [System.Runtime.InteropServices.DispId(1105), System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)] void Close([System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct), System.Runtime.InteropServices.Optional]  ref object SaveChanges, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct), System.Runtime.InteropServices.Optional]  ref object OriginalFormat, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct), System.Runtime.InteropServices.Optional]  ref object RouteDocument);
        /// <summary>
        /// Start and End are passed as VARIANTs by reference, like the arguments of Close. The
        /// result is a COM Range interface tied to this document, not a copy of its text.
        /// </summary>
        [System.Runtime.InteropServices.DispId(2000), System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)] [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] Range Range([System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct), System.Runtime.InteropServices.Optional]  ref object Start, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct), System.Runtime.InteropServices.Optional]  ref object End);
        /// <summary>
        /// All seventeen arguments are positional VARIANTs, so a caller that sets only a few should
        /// use named arguments such as FileName and FileFormat and leave the rest to the missing
        /// marker. A value put in the wrong position goes to a different Word option without a
        /// compile error, because every parameter is object.
        /// </summary>
        [System.Runtime.InteropServices.DispId(568), System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)] void SaveAs2([System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct), System.Runtime.InteropServices.Optional]  ref object FileName, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct), System.Runtime.InteropServices.Optional]  ref object FileFormat, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct), System.Runtime.InteropServices.Optional]  ref object LockComments, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct), System.Runtime.InteropServices.Optional]  ref object Password, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct), System.Runtime.InteropServices.Optional]  ref object AddToRecentFiles, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct), System.Runtime.InteropServices.Optional]  ref object WritePassword, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct), System.Runtime.InteropServices.Optional]  ref object ReadOnlyRecommended, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct), System.Runtime.InteropServices.Optional]  ref object EmbedTrueTypeFonts, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct), System.Runtime.InteropServices.Optional]  ref object SaveNativePictureFormat, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct), System.Runtime.InteropServices.Optional]  ref object SaveFormsData, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct), System.Runtime.InteropServices.Optional]  ref object SaveAsAOCELetter, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct), System.Runtime.InteropServices.Optional]  ref object Encoding, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct), System.Runtime.InteropServices.Optional]  ref object InsertLineBreaks, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct), System.Runtime.InteropServices.Optional]  ref object AllowSubstitutions, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct), System.Runtime.InteropServices.Optional]  ref object LineEnding, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct), System.Runtime.InteropServices.Optional]  ref object AddBiDiMarks, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct), System.Runtime.InteropServices.Optional]  ref object CompatibilityMode);
    }
}
