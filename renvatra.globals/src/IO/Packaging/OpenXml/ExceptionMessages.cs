/*
 * Holds the message texts used for exceptions in the OpenXml packaging code, one read-only static
 * property per message. Every getter returns a fixed string equal to its own property name, so an
 * exception built from one carries that key rather than a sentence.
 */
namespace RENVATRA.IO.Packaging.OpenXml {
/// <summary>
/// The values are properties rather than const fields, so callers read them at run time instead of
/// having the text copied into their own compiled code.
/// </summary>
internal static class ExceptionMessages {
    
    /// <summary>
    /// No getter takes arguments or builds text; details such as a part or attribute name have to
    /// be added by the caller.
    /// </summary>
    public static string AddedPartIsNotAllowed {
        get {
            return "AddedPartIsNotAllowed";
        }
    }
    
    public static string CanNotChangeDocumentType {
        get {
            return "CanNotChangeDocumentType";
        }
    }
    
    public static string CanNotChangeDocumentTypeSerious {
        get {
            return "CanNotChangeDocumentTypeSerious";
        }
    }
    
    public static string CycleReference {
        get {
            return "CycleReference";
        }
    }
    
    public static string DocumentTooBig {
        get {
            return "DocumentTooBig";
        }
    }
    
    public static string ElementIsPartOfTree {
        get {
            return "ElementIsPartOfTree";
        }
    }
    
    public static string EmptyCollection {
        get {
            return "EmptyCollection";
        }
    }
    
    public static string ErrorContentType {
        get {
            return "ErrorContentType";
        }
    }
    
    public static string ExistExtensionPartFactory {
        get {
            return "ExistExtensionPartFactory";
        }
    }
    
    public static string ExtendedPartIsOpenXmlPart {
        get {
            return "ExtendedPartIsOpenXmlPart";
        }
    }
    
    public static string ExtendedPartNotAllowed {
        get {
            return "ExtendedPartNotAllowed";
        }
    }
    
    public static string InvalidAttribute {
        get {
            return "InvalidAttribute";
        }
    }
    
    public static string InvalidContentTypePart {
        get {
            return "InvalidContentTypePart";
        }
    }
    
    public static string InvalidMainPartContentType {
        get {
            return "InvalidMainPartContentType";
        }
    }
    
    public static string InvalidOuterXml {
        get {
            return "InvalidOuterXml";
        }
    }
    
    public static string InvalidPackageType {
        get {
            return "InvalidPackageType";
        }
    }
    
    public static string InvalidPartContentType {
        get {
            return "InvalidPartContentType";
        }
    }
    
    public static string LeafElementNoText {
        get {
            return "LeafElementNoText";
        }
    }
    
    public static string MainPartIsDifferent {
        get {
            return "MainPartIsDifferent";
        }
    }
    
    public static string NoMainPart {
        get {
            return "NoMainPart";
        }
    }
    
    public static string NonCompositeNoChild {
        get {
            return "NonCompositeNoChild";
        }
    }
    
    public static string NonElementNoText {
        get {
            return "NonElementNoText";
        }
    }
    
    public static string NonImplemented {
        get {
            return "NonImplemented";
        }
    }
    
    public static string NotABiblioPart {
        get {
            return "NotABiblioPart";
        }
    }
    
    public static string OnlyOnePartAllowed {
        get {
            return "OnlyOnePartAllowed";
        }
    }
    
    public static string PackageAccessModeIsReadonly {
        get {
            return "PackageAccessModeIsReadonly";
        }
    }
    
    public static string PackageAccessModeShouldBeWrite {
        get {
            return "PackageAccessModeShouldBeWrite";
        }
    }
    
    public static string PackageMustCanBeRead {
        get {
            return "PackageMustCanBeRead";
        }
    }
    
    public static string PackageRelatedArgumentNullException {
        get {
            return "PackageRelatedArgumentNullException";
        }
    }
    
    public static string PartIsDestroyed {
        get {
            return "PartIsDestroyed";
        }
    }
    
    public static string PartIsEmpty {
        get {
            return "PartIsEmpty";
        }
    }
    
    public static string PartIsNotAllowed {
        get {
            return "PartIsNotAllowed";
        }
    }
    
    public static string PartLoaded {
        get {
            return "PartLoaded";
        }
    }
    
    public static string PartUnknown {
        get {
            return "PartUnknown";
        }
    }
    
    public static string RelationshipIdConflict {
        get {
            return "RelationshipIdConflict";
        }
    }
    
    public static string RequiredPartDoNotExist {
        get {
            return "RequiredPartDoNotExist";
        }
    }
    
    public static string StreamAccessModeShouldBeWrite {
        get {
            return "StreamAccessModeShouldBeWrite";
        }
    }
    
    public static string StringArgumentEmptyException {
        get {
            return "StringArgumentEmptyException";
        }
    }
    
    public static string UnexpectedPartAtLoading {
        get {
            return "UnexpectedPartAtLoading";
        }
    }
    
    public static string UnknownAttribute {
        get {
            return "UnknownAttribute";
        }
    }
    
    public static string UnknownElementNoText {
        get {
            return "UnknownElementNoText";
        }
    }
    
    public static string ValidationException {
        get {
            return "ValidationException";
        }
    }
}
}
