/*
 * Declares plain data-holder classes: an import checkpoint, an offline-join result, three
 * identically shaped pairs of source and target directory names, two single-flag results, an error
 * result and a record of item details. Each property is an unvalidated get and set over a private
 * backing field. Each class has only a parameterless constructor, so every value keeps its type
 * default until a caller assigns it. None of these classes calls into another.
 */
using System;
using System.Collections.Generic;
using WelbeRia.PowerSyncPro.Driver.Data;

namespace DirectorySync;

/// <summary>
/// Holds import position for one directory name. NextUsn starts at 0 and IsFullImport at false, and
/// nothing here checks that NextUsn is non-negative or only grows.
/// </summary>
public class ImportCheckpoint
{
    private string _directoryName;
    private long _nextUsn;
    private bool _isFullImport;
    /// <summary>
    /// Null until a caller assigns a dictionary, so storing attributes for an ObjectType needs both
    /// the dictionary and its list created first. The getter hands out the same instance, so edits
    /// through it are seen by every holder of this checkpoint.
    /// </summary>
    private Dictionary<ObjectType, List<string>> _objectAttributesToImport;

    public ImportCheckpoint()
    {
    }

    public string DirectoryName
    {
        get => _directoryName;
        set => _directoryName = value;
    }

    public long NextUsn
    {
        get => _nextUsn;
        set => _nextUsn = value;
    }

    public bool IsFullImport
    {
        get => _isFullImport;
        set => _isFullImport = value;
    }

    public Dictionary<ObjectType, List<string>> ObjectAttributesToImport
    {
        get => _objectAttributesToImport;
        set => _objectAttributesToImport = value;
    }
}

/// <summary>
/// WasSuccessful, ErrorMessage and DoesAccountAlreadyExist are set independently. Nothing here
/// prevents, for example, WasSuccessful true alongside a non-null ErrorMessage, so readers decide
/// which field wins.
/// </summary>
public class OfflineJoinResult
{
    private bool _wasSuccessful;
    /// <summary>
    /// The setter stores the array reference itself, so later writes to the caller's array show
    /// through this property; the value is null until assigned.
    /// </summary>
    private byte[] _offlineDomainJoinPackage;
    private string _errorMessage;
    private bool _doesAccountAlreadyExist;

    public OfflineJoinResult()
    {
    }

    public bool WasSuccessful
    {
        get => _wasSuccessful;
        set => _wasSuccessful = value;
    }

    public byte[] OfflineDomainJoinPackage
    {
        get => _offlineDomainJoinPackage;
        set => _offlineDomainJoinPackage = value;
    }

    public string ErrorMessage
    {
        get => _errorMessage;
        set => _errorMessage = value;
    }

    public bool DoesAccountAlreadyExist
    {
        get => _doesAccountAlreadyExist;
        set => _doesAccountAlreadyExist = value;
    }
}

/// <summary>
/// DirectoryMoveRequest, DirectoryMoveData and DirectoryMoveDetails each hold the same two string
/// fields but are unrelated types. Moving values from one to another means copying both properties
/// by hand.
/// </summary>
public class DirectoryMoveRequest
{
    private string _sourceDirectoryName;
    private string _targetDirectoryName;

    public DirectoryMoveRequest()
    {
    }

    public string SourceDirectoryName
    {
        get => _sourceDirectoryName;
        set => _sourceDirectoryName = value;
    }

    public string TargetDirectoryName
    {
        get => _targetDirectoryName;
        set => _targetDirectoryName = value;
    }
}

/// <summary>
/// FlagResult and StateResult each carry one WasSuccessful flag that defaults to false, so an
/// instance nobody set reads as a failure.
/// </summary>
public class FlagResult
{
    private bool _wasSuccessful;

    public FlagResult()
    {
    }

    public bool WasSuccessful
    {
        get => _wasSuccessful;
        set => _wasSuccessful = value;
    }
}

public class DirectoryMoveData
{
    private string _sourceDirectoryName;
    private string _targetDirectoryName;

    public DirectoryMoveData()
    {
    }

    public string SourceDirectoryName
    {
        get => _sourceDirectoryName;
        set => _sourceDirectoryName = value;
    }

    public string TargetDirectoryName
    {
        get => _targetDirectoryName;
        set => _targetDirectoryName = value;
    }
}

public class StateResult
{
    private bool _wasSuccessful;

    public StateResult()
    {
    }

    public bool WasSuccessful
    {
        get => _wasSuccessful;
        set => _wasSuccessful = value;
    }
}

public class DirectoryMoveDetails
{
    private string _sourceDirectoryName;
    private string _targetDirectoryName;

    public DirectoryMoveDetails()
    {
    }

    public string SourceDirectoryName
    {
        get => _sourceDirectoryName;
        set => _sourceDirectoryName = value;
    }

    public string TargetDirectoryName
    {
        get => _targetDirectoryName;
        set => _targetDirectoryName = value;
    }
}

/// <summary>
/// Defaults are false and null, so an unset instance reads as failed with no message. Nothing links
/// the two fields, so a success can still carry a message.
/// </summary>
public class OperationErrorResult
{
    private bool _wasSuccessful;
    private string _errorMessage;

    public OperationErrorResult()
    {
    }

    public bool WasSuccessful
    {
        get => _wasSuccessful;
        set => _wasSuccessful = value;
    }

    public string ErrorMessage
    {
        get => _errorMessage;
        set => _errorMessage = value;
    }
}

/// <summary>
/// The nullable date, size, GUID and count fields separate "not provided" from a real zero; for
/// example, a Size of null differs from a Size of 0. The string fields have no such marker and
/// simply stay null.
/// </summary>
public class DriveItemDetails
{
    private string _id;
    private string _name;
    private string _specialFolderId;
    private string _eTag;
    private string _cTag;
    private DateTimeOffset? _createdDateTime;
    private DateTimeOffset? _lastModifiedDateTime;
    private string _webUrl;
    private long? _size;
    private string _createdByDisplayName;
    private string _lastModifiedByDisplayName;
    private string _parentId;
    private string _quickXorHash;
    /// <summary>
    /// Not nullable, so an unset ItemType holds whichever ResultKind value has the underlying
    /// number zero.
    /// </summary>
    private ResultKind _itemType;
    private Guid? _sharepointListItemUniqueId;
    private Guid? _sharePointListId;
    private string _webDavUrl;
    private int? _sharePointListItemId;
    private string _packageType;
    private int? _folderDepth;
    private int? _childCount;
    /// <summary>
    /// Defaults to false, so an item reads as not deleted unless a caller sets the flag.
    /// </summary>
    private bool _isDeleted;

    public DriveItemDetails()
    {
    }

    public string Id
    {
        get => _id;
        set => _id = value;
    }

    public string Name
    {
        get => _name;
        set => _name = value;
    }

    public string SpecialFolderId
    {
        get => _specialFolderId;
        set => _specialFolderId = value;
    }

    public string ETag
    {
        get => _eTag;
        set => _eTag = value;
    }

    public string CTag
    {
        get => _cTag;
        set => _cTag = value;
    }

    public DateTimeOffset? CreatedDateTime
    {
        get => _createdDateTime;
        set => _createdDateTime = value;
    }

    public DateTimeOffset? LastModifiedDateTime
    {
        get => _lastModifiedDateTime;
        set => _lastModifiedDateTime = value;
    }

    public string WebUrl
    {
        get => _webUrl;
        set => _webUrl = value;
    }

    public long? Size
    {
        get => _size;
        set => _size = value;
    }

    public string CreatedByDisplayName
    {
        get => _createdByDisplayName;
        set => _createdByDisplayName = value;
    }

    public string LastModifiedByDisplayName
    {
        get => _lastModifiedByDisplayName;
        set => _lastModifiedByDisplayName = value;
    }

    public string ParentId
    {
        get => _parentId;
        set => _parentId = value;
    }

    public string QuickXorHash
    {
        get => _quickXorHash;
        set => _quickXorHash = value;
    }

    public ResultKind ItemType
    {
        get => _itemType;
        set => _itemType = value;
    }

    public Guid? SharepointListItemUniqueId
    {
        get => _sharepointListItemUniqueId;
        set => _sharepointListItemUniqueId = value;
    }

    public Guid? SharePointListId
    {
        get => _sharePointListId;
        set => _sharePointListId = value;
    }

    public string WebDavUrl
    {
        get => _webDavUrl;
        set => _webDavUrl = value;
    }

    public int? SharePointListItemId
    {
        get => _sharePointListItemId;
        set => _sharePointListItemId = value;
    }

    public string PackageType
    {
        get => _packageType;
        set => _packageType = value;
    }

    public int? FolderDepth
    {
        get => _folderDepth;
        set => _folderDepth = value;
    }

    public int? ChildCount
    {
        get => _childCount;
        set => _childCount = value;
    }

    public bool IsDeleted
    {
        get => _isDeleted;
        set => _isDeleted = value;
    }
}
