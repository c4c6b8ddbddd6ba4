/*
 * Thin static wrappers that cast handle pointers to native smart-pointer types and forward
 * release, assign and reset calls to the matching native helpers, plus fixed-size allocators, a
 * player-status mapping and a progress callback. The rest of the code filters and picks resources
 * held in dictionaries that map an int key to a list of CreateResource items. Each filter builds a
 * new dictionary with the same keys and new lists, except the date sort, which reorders and reuses
 * the input lists. FilterResource_SelectOneADay splits each key's list into runs of the same
 * calendar day and picks one item per run. It makes that pick through a chain of favorite and face
 * filters, each of which narrows the set only while more than one item remains.
 */
using vfcore;
using SmartMovie;
using std;
using SmartPlayer;
using PelriTro;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

internal partial class Module1
{
    /// <summary>
    /// Only negative HRESULTs count as failures, so zero and positive success codes return
    /// normally.
    /// </summary>
    internal static void ThrowIfFailed(int hr)
    {
      if (hr < 0)
        Marshal.ThrowExceptionForHR(hr);
    }

    /// <summary>
    /// Passes all three arguments on unchanged; HandleAssetDbNotification does the work.
    /// </summary>
    internal static unsafe void ForwardAssetDbNotification(AssetDbNotificationWrapper* notificationWrapper, uint dwReason, void* lpParam)
    {
      HandleAssetDbNotification(notificationWrapper, dwReason, lpParam);
    }

    /// <summary>
    /// Like the other Release, Assign and Reset wrappers here, this reinterprets the handle pointer
    /// as the native smart-pointer type, so the handle must point at memory laid out as that type.
    /// </summary>
    internal static unsafe void ReleaseObjectMemory(ObjectMemoryHandle* d) => ReleaseCPObjectMemory((CPObjectMemory*) d);

    internal static unsafe ObjectMemoryHandle* AssignObjectMemory(
      ObjectMemoryHandle* d,
      ObjectMemoryHandle* other)
    {
      AssignCPObjectMemory((CPObjectMemory*) d, (CPObjectMemory*) other);
      // Returning d, the assigned-to handle, lets callers chain on the result as with an
      // assignment operator.
      return d;
    }

    internal static unsafe void ReleaseRtObjectRef(RtObjectRef* d) => ReleaseCPRTObject((CPRTObject*) d);

    /// <summary>
    /// Always releases the held memory. Bit 0 of flags also frees the 8-byte handle itself. The
    /// pointer is returned in both cases and must not be used after it was freed.
    /// </summary>
    internal static unsafe void* FreeObjectMemory(ObjectMemoryHandle* d, uint flags)
    {
      // The held memory is released first, while the handle is still valid, and only then is the
      // 8-byte handle itself freed.
      ReleaseObjectMemory(d);
      if ((flags & 1U) != 0U)
        delete((void*) d, 8UL);
      return (void*) d;
    }

    internal static unsafe ObjectMemoryHandle* ResetObjectMemory(ObjectMemoryHandle* d)
    {
      ResetCPObjectMemory((CPObjectMemory*) d);
      return d;
    }

    internal static unsafe CNGDocument* ResolveNgDocument(ObjectMemoryHandle* d)
    {
      return AsCNGDocument(d);
    }

    /// <summary>
    /// Identical to ResolveNgDocument. Both return what AsCNGDocument gives for the handle.
    /// </summary>
    internal static unsafe CNGDocument* ResolveNgDocumentAlt(ObjectMemoryHandle* d)
    {
      return AsCNGDocument(d);
    }

    /// <summary>
    /// sSizeObject is ignored; the release call does not need a size.
    /// </summary>
    internal static unsafe void ReleaseBjObject(void* pObject, ulong sSizeObject) => ReleaseBjObjectHandle((BjObjectHandle*) pObject);

    internal static unsafe void AssignBjObject(
      void* pObject,
      void* pOther,
      ulong sSizeObject)
    {
      // sSizeObject is ignored here as well; only the two handle pointers reach the native assign.
      AssignBjObjectHandle((BjObjectHandle*) pObject, (BjObjectHandle*) pOther);
    }

    internal static unsafe void ReleaseNgDocument(void* pObject, ulong sSizeObject) => ReleaseCNGDocument((CNGDocument*) pObject);

    internal static unsafe void InitObjectAllocator()
    {
      // Creates an allocator of 8-byte blocks. FreeObjectAllocation hands memory back to the
      // allocator stored here, so this must run before any free.
      ObjectAllocator = NewFixedAllocator(8UL);
    }

    /// <summary>
    /// d is not used; p goes back to ObjectAllocator, so p must have come from that allocator.
    /// </summary>
    internal static unsafe void FreeObjectAllocation(CCPRTObjectAllocator.CCPRTObjectNewDelete* d, void* p) => FreeAllocation(ObjectAllocator, p);

    internal static unsafe void InitRtoAllocator()
    {
      RtoAllocator = NewFixedAllocator(8UL);
    }

    /// <summary>
    /// p goes back to RtoAllocator, which InitRtoAllocator must have created first.
    /// </summary>
    internal static unsafe void FreeRtoAllocation(CCPRTOAllocator.CCPRTONewDelete* d, void* p) => FreeAllocation(RtoAllocator, p);

    internal static unsafe void InitNgoAllocator()
    {
      NgoAllocator = NewFixedAllocator(8UL);
    }

    /// <summary>
    /// p goes back to NgoAllocator, which InitNgoAllocator must have created first.
    /// </summary>
    internal static unsafe void FreeNgoAllocation(CCPNGOAllocator.CCPNGONewDelete* d, void* p) => FreeAllocation(NgoAllocator, p);

    internal static unsafe void InitRtiAllocator()
    {
      // Unlike the other three allocators, this one hands out 16-byte blocks.
      RtiAllocator = NewFixedAllocator(16UL);
    }

    internal static unsafe void FreeRtiAllocation(CCPRTIAllocator.CCPRTINewDelete* d, void* p) => FreeAllocation(RtiAllocator, p);

    internal static unsafe void ReleaseRtObjectWrapper(NativeObject* d) => ReleaseCPRTObject((CPRTObject*) d);

    internal static unsafe void ReleaseRawClipObject(RawClipObjectHandle* d) => ReleaseCPRTObject((CPRTObject*) d);

    /// <summary>
    /// Resets the wrapped reference and returns the same pointer, so the call can be chained.
    /// </summary>
    internal static unsafe NativeObject* ResetRtObjectWrapper(NativeObject* d)
    {
      ResetCPRTObject((CPRTObject*) d);
      return d;
    }

    internal static unsafe CRTObject* GetCrtObject(NativeObject* d)
    {
      return AsCRTObject((CPRTObject*) d);
    }

    internal static unsafe NativeObject* AssignRtObjectWrapper(NativeObject* d, NativeObject* other)
    {
      AssignCPRTObject((CPRTObject*) d, (CPRTObject*) other);
      return d;
    }

    internal static unsafe void ReleaseExternalMediaObject(ExternalMediaObjectHandle* d) => ReleaseCPRTObject((CPRTObject*) d);

    /// <summary>
    /// Placement delete frees nothing, because placement new below allocates nothing.
    /// </summary>
    internal static unsafe void delete(void* A_0, void* A_1, m.__clr_placement_new_t A_2)
    {
    }

    /// <summary>
    /// The size argument is ignored and the caller's storage is returned as is, so the object is
    /// built in place.
    /// </summary>
    internal static unsafe void* PlacementNew(ulong __unnamed000, void* _Where, m.__clr_placement_new_t __unnamed002) => _Where;

    internal static unsafe void ReleaseTrackObject(TrackObjectHandle* d) => ReleaseCPRTObject((CPRTObject*) d);

    internal static unsafe EPlayerStatus ConvertPlayerStatus(PlayerStatus* type)
    {
      EPlayerStatus playerStatus;
      // PS_Stop maps to PLAYER_READY, not to a stopped state. Any value not listed falls to the
      // default and reads as PLAYER_LOADING.
      switch (*type)
      {
        case PlayerStatus.PS_Loading:
          playerStatus = EPlayerStatus.PLAYER_LOADING;
          break;
        case PlayerStatus.PS_Stop:
          playerStatus = EPlayerStatus.PLAYER_READY;
          break;
        case PlayerStatus.PS_Play:
          playerStatus = EPlayerStatus.PLAYER_PLAYING;
          break;
        case PlayerStatus.PS_Finish:
          playerStatus = EPlayerStatus.PLAYER_PLAY_FINISH;
          break;
        case PlayerStatus.PS_None:
          playerStatus = EPlayerStatus.PLAYER_CLOSED;
          break;
        default:
          playerStatus = EPlayerStatus.PLAYER_LOADING;
          break;
      }
      return playerStatus;
    }

    internal static unsafe void ReleaseNgObjectRef(NgObjectRef* d) => ReleaseCPNGObject((CPNGObject*) d);

    internal static unsafe NgObjectRef* ResetNgObjectRef(NgObjectRef* d)
    {
      ResetCPNGObject((CPNGObject*) d);
      return d;
    }

    internal static unsafe void ReleaseBvObject(FixedBlock8B* d) => ReleaseCPNGObject((CPNGObject*) d);

    internal static unsafe void ReleaseEnObject(EnObjectHandle* d) => ReleaseCPRTObject((CPRTObject*) d);

    internal static unsafe void ReleaseEoObject(EoObjectHandle* d) => ReleaseCPRTObject((CPRTObject*) d);

    internal static unsafe void ReleaseEpObject(FixedBlock8C* d) => ReleaseCPNGObject((CPNGObject*) d);

    internal static unsafe SampleObjectHandle* ResetSampleObject(SampleObjectHandle* d)
    {
      // Releases the slot through ReleaseSampleSlot, then returns the same pointer so the caller
      // can keep using the emptied handle.
      ReleaseSampleSlot((SampleSlot*) d);
      return d;
    }

    internal static unsafe void ReleaseBwObject(BwObjectHandle* d) => ReleaseCPRTObject((CPRTObject*) d);

    internal static unsafe void ReleaseEuObject(EuObjectHandle* d) => ReleaseFlObjectHandle((FlObjectHandle*) d);

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool NotifyCreateProgress(n.__l6.ProgressTarget* d, int p, int count)
    {
      // IsCancel starts false, so the run goes on unless a handler sets it.
      CreateProgressEventArgs progressEventArgs = new CreateProgressEventArgs();
      progressEventArgs.IsCancel = false;
      progressEventArgs.Status = CreateStatus.Create_Resource;
      progressEventArgs.TotalCount = count;
      // p counts the items already done. For example, p = 3 and count = 10 report 7 remaining.
      progressEventArgs.RemainFiles = count - p;
      IDocumentManager publicObject = PublicInterface.Get<IDocumentManager>();
      DocumentManager documentManager = publicObject as DocumentManager;
      // The args are passed by ref, so a handler that sets IsCancel is seen on the next line.
      documentManager.NotifyCreateFilesProgress(ref progressEventArgs);
      // Returns true to continue and false once a handler has asked to cancel.
      return !progressEventArgs.IsCancel;
    }

    internal static unsafe void ReleasePlayeeObject(PlayeeObjectHandle* d) => ReleasePlayerSlot((PlayerSlot*) d);

    /// <summary>
    /// Drops non-favorite videos whose time window nearly matches a video already kept. Every key
    /// still gets an entry, even when its list ends up empty.
    /// </summary>
    internal static Dictionary<int, List<CreateResource>> FilterResource_SimilarityDetection_VIDEO(
      Dictionary<int, List<CreateResource>> res)
    {
      Dictionary<int, List<CreateResource>> createResourceListMap = new Dictionary<int, List<CreateResource>>();
      List<CreateResource> keptVideos = new List<CreateResource>();
      // keptVideos is shared by every key, so a video is compared against the videos kept under all
      // earlier keys as well, not just its own list.
      foreach (KeyValuePair<int, List<CreateResource>> keyValuePair in res)
      {
        List<CreateResource> kept = new List<CreateResource>();
        int count = keyValuePair.Value.Count;
        for (int index = 0; index < count; ++index)
        {
          bool isKept = true;
          // Items that are not videos leave isKept true and are always copied through unchanged.
          if (keyValuePair.Value[index].Record.AssetType == DbAssetManager.VideoAsset)
          {
            // Duration is treated as seconds when it is turned into a TimeSpan below.
            double numDuration = (double) keyValuePair.Value[index].Record.Duration;
            DateTime dateTime = keyValuePair.Value[index].Record.DateTaken;
            // Favorites and videos dated 1980 or earlier skip the comparison and are always kept.
            // They are still added to keptVideos, so later videos are checked against them.
            if (keyValuePair.Value[index].Record.FavoriteStatus == 0 && dateTime.Year > 1980)
            {
              foreach (CreateResource createResource in keptVideos)
              {
                // A video counts as a near-duplicate when its date taken, shifted back by its
                // duration in seconds, is within 20 seconds of an already kept video's date, or the
                // reverse.
                if (Math.Abs((dateTime - TimeSpan.FromSeconds(numDuration) - createResource.Record.DateTaken).TotalSeconds) >= 20.0)
                {
                  if (Math.Abs((createResource.Record.DateTaken - TimeSpan.FromSeconds(numDuration) - dateTime).TotalSeconds) >= 20.0)
                    continue;
                }
                // Example: a kept video is dated 10:00:00 and a new one 10:00:30 with 15 s
                // duration. 10:00:30 − 15 s − 10:00:00 = 15 s, which is under 20, so the new video
                // is dropped and the search stops.
                isKept = false;
                break;
              }
            }
            // Only kept videos join keptVideos, so a dropped video never becomes a reference for
            // later ones.
            if (isKept)
              keptVideos.Add(keyValuePair.Value[index]);
          }
          if (isKept)
          {
            kept.Add(keyValuePair.Value[index]);
          }
        }
        createResourceListMap[keyValuePair.Key] = kept;
      }
      return createResourceListMap;
    }

    internal static Dictionary<int, List<CreateResource>> FilterResource_DbFileRecordToResource(
      Dictionary<int, List<DbFileRecord>> dbFileRecordList)
    {
      // Each output Record is the object the database returns for the input record's Guid, not the
      // input record itself. The as-cast leaves Record null when that object is not a
      // DbFileRecord. All other CreateResource fields keep their defaults.
      IAssetDbQuery publicInterface = PublicInterface.Get<IAssetDbQuery>();
      Dictionary<int, List<CreateResource>> createResourceListMap = new Dictionary<int, List<CreateResource>>();
      foreach (KeyValuePair<int, List<DbFileRecord>> dbFileRecord in dbFileRecordList)
      {
        int count = dbFileRecord.Value.Count;
        List<CreateResource> list = new List<CreateResource>();
        for (int index = 0; index < count; ++index)
        {
          CreateResource createResource = new CreateResource();
          createResource.Record = publicInterface.GetDbObject(dbFileRecord.Value[index].Guid) as DbFileRecord;
          list.Add(createResource);
        }
        createResourceListMap[dbFileRecord.Key] = list;
      }
      return createResourceListMap;
    }

    internal static double FilterResource_GetDuration(
      Dictionary<int, List<CreateResource>> inList)
    {
      double duration = 0.0;
      foreach (KeyValuePair<int, List<CreateResource>> keyValuePair in inList)
      {
        int count = keyValuePair.Value.Count;
        for (int index = 0; index < count; ++index)
        {
          // Items with zero Speed add nothing, which avoids division by zero. For example, MarkIn
          // 2, MarkOut 10 and Speed 2 add 4.
          if (keyValuePair.Value[index].Speed != 0.0)
          {
            CreateResource createResource = keyValuePair.Value[index];
            duration += (createResource.MarkOut - createResource.MarkIn) / createResource.Speed;
          }
        }
      }
      return duration;
    }

    /// <summary>
    /// Keeps a non-favorite picture only when its face IDs under folderID include the list's key.
    /// Videos and favorite pictures always pass.
    /// </summary>
    internal static Dictionary<int, List<CreateResource>> FilterResource_RemovePhotosWithOutFace(
      Dictionary<int, List<CreateResource>> res,
      int folderID)
    {
      Dictionary<int, List<CreateResource>> createResourceListMap = new Dictionary<int, List<CreateResource>>();
      foreach (KeyValuePair<int, List<CreateResource>> keyValuePair in res)
      {
        int count = keyValuePair.Value.Count;
        List<CreateResource> list = new List<CreateResource>();
        for (int index = 0; index < count; ++index)
        {
          // isKept starts false, so a non-favorite picture with no FaceIDs entry for folderID is
          // dropped. The else branch keeps everything else.
          bool isKept = false;
          if (keyValuePair.Value[index].Record.AssetType == DbAssetManager.PictureAsset
            && keyValuePair.Value[index].Record.FavoriteStatus == 0)
          {
            // Scanning the keys for folderID acts as a lookup; the face list is then read by
            // folderID.
            foreach (int faceFolderID in keyValuePair.Value[index].Record.FaceIDs.Keys)
            {
              if (faceFolderID == folderID)
              {
                List<int> faceIDs = keyValuePair.Value[index].Record.FaceIDs[folderID];
                foreach (int faceID in faceIDs)
                {
                  // Key -1 matches any face, so under that key a picture passes as long as its
                  // list for folderID is not empty.
                  if (faceID == keyValuePair.Key || keyValuePair.Key == -1)
                  {
                    isKept = true;
                    break;
                  }
                }
                if (isKept)
                  break;
              }
            }
          }
          else
            isKept = true;
          if (isKept)
          {
            list.Add(keyValuePair.Value[index]);
          }
        }
        createResourceListMap[keyValuePair.Key] = list;
      }
      return createResourceListMap;
    }

    /// <summary>
    /// The same rule as the picture filter above, but applied to non-favorite videos; pictures and
    /// favorite videos always pass.
    /// </summary>
    internal static Dictionary<int, List<CreateResource>> FilterResource_RemoveVideosWithOutFace(
      Dictionary<int, List<CreateResource>> res,
      int folderID)
    {
      Dictionary<int, List<CreateResource>> createResourceListMap = new Dictionary<int, List<CreateResource>>();
      foreach (KeyValuePair<int, List<CreateResource>> keyValuePair in res)
      {
        int count = keyValuePair.Value.Count;
        List<CreateResource> list = new List<CreateResource>();
        for (int index = 0; index < count; ++index)
        {
          bool isKept = false;
          if (keyValuePair.Value[index].Record.AssetType == DbAssetManager.VideoAsset
            && keyValuePair.Value[index].Record.FavoriteStatus == 0)
          {
            foreach (int faceFolderID in keyValuePair.Value[index].Record.FaceIDs.Keys)
            {
              if (faceFolderID == folderID)
              {
                List<int> faceIDs = keyValuePair.Value[index].Record.FaceIDs[folderID];
                foreach (int faceID in faceIDs)
                {
                  if (faceID == keyValuePair.Key || keyValuePair.Key == -1)
                  {
                    isKept = true;
                    break;
                  }
                }
                if (isKept)
                  break;
              }
            }
          }
          else
            isKept = true;
          if (isKept)
          {
            list.Add(keyValuePair.Value[index]);
          }
        }
        createResourceListMap[keyValuePair.Key] = list;
      }
      return createResourceListMap;
    }

    /// <summary>
    /// Drops every non-favorite picture whatever its faces; videos and favorite pictures pass.
    /// </summary>
    internal static Dictionary<int, List<CreateResource>> FilterResource_RemovePhotosWithFace(
      Dictionary<int, List<CreateResource>> res)
    {
      Dictionary<int, List<CreateResource>> createResourceListMap = new Dictionary<int, List<CreateResource>>();
      foreach (KeyValuePair<int, List<CreateResource>> keyValuePair in res)
      {
        int count = keyValuePair.Value.Count;
        List<CreateResource> list = new List<CreateResource>();
        for (int index = 0; index < count; ++index)
        {
          bool isKept = true;
          if (keyValuePair.Value[index].Record.AssetType == DbAssetManager.PictureAsset)
          {
            if (keyValuePair.Value[index].Record.FavoriteStatus == 0)
              isKept = false;
          }
          if (isKept)
          {
            list.Add(keyValuePair.Value[index]);
          }
        }
        createResourceListMap[keyValuePair.Key] = list;
      }
      return createResourceListMap;
    }

    internal static Dictionary<int, List<CreateResource>> FilterResource_SelectWithFavorite(
      Dictionary<int, List<CreateResource>> res)
    {
      Dictionary<int, List<CreateResource>> createResourceListMap = new Dictionary<int, List<CreateResource>>();
      foreach (KeyValuePair<int, List<CreateResource>> keyValuePair in res)
      {
        int count = keyValuePair.Value.Count;
        List<CreateResource> list = new List<CreateResource>();
        for (int index = 0; index < count; ++index)
        {
          // Only FavoriteStatus exactly 16 is selected. The other filters treat any non-zero
          // status as favorite.
          if (keyValuePair.Value[index].Record.FavoriteStatus == 16)
          {
            list.Add(keyValuePair.Value[index]);
          }
        }
        createResourceListMap[keyValuePair.Key] = list;
      }
      return createResourceListMap;
    }

    /// <summary>
    /// Dates before 1900 count as unknown and sort after all real dates. Two unknown dates compare
    /// equal. For example, 1899 against 2015 gives 1, which moves the 1899 item later.
    /// </summary>
    internal static int ComparisonCreateResource(CreateResource x, CreateResource y)
    {
      int result;
      if (x.Record.DateTaken.Year < 1900 && y.Record.DateTaken.Year < 1900)
        result = 0;
      else if (x.Record.DateTaken.Year < 1900)
        result = 1;
      else if (y.Record.DateTaken.Year < 1900)
        result = -1;
      else
      {
        result = DateTime.Compare(x.Record.DateTaken, y.Record.DateTaken);
      }
      return result;
    }

    internal static Dictionary<int, List<CreateResource>> FilterResource_SortByDateTaken(
      Dictionary<int, List<CreateResource>> res)
    {
      Dictionary<int, List<CreateResource>> createResourceListMap = new Dictionary<int, List<CreateResource>>();
      foreach (KeyValuePair<int, List<CreateResource>> keyValuePair in res)
      {
        // The lists are sorted in place and stored as is, so the caller's input lists are
        // reordered as well.
        keyValuePair.Value.Sort(ComparisonCreateResource);
        createResourceListMap[keyValuePair.Key] = keyValuePair.Value;
      }
      return createResourceListMap;
    }

    /// <summary>
    /// Counts items across all keys, not only one key's list.
    /// </summary>
    internal static int FilterResource_GetCount(Dictionary<int, List<CreateResource>> inList)
    {
      int total = 0;
      foreach (KeyValuePair<int, List<CreateResource>> keyValuePair in inList)
      {
        int count = keyValuePair.Value.Count;
        total += count;
      }
      return total;
    }

    internal static CreateResource FilterResource_GetOneCreateResourceSameDate(
      Dictionary<int, List<CreateResource>> res,
      int faceID,
      int folderID)
    {
      // Narrows step by step: pictures without a matching face, then videos without one, then
      // non-favorite pictures. Each step is taken only while more than one item remains across all
      // keys. The result is the first item under faceID in the narrowest set that is not empty, so
      // that set must hold faceID with at least one item.
      Dictionary<int, List<CreateResource>> inList1 = FilterResource_RemovePhotosWithOutFace(res, folderID);
      CreateResource createResource = new CreateResource();
      if (FilterResource_GetCount(inList1) > 1)
      {
        Dictionary<int, List<CreateResource>> inList2 = FilterResource_RemoveVideosWithOutFace(inList1, folderID);
        if (FilterResource_GetCount(inList2) > 1)
        {
          Dictionary<int, List<CreateResource>> inList3 = FilterResource_RemovePhotosWithFace(inList2);
          // At this step a single remaining item is enough, unlike the earlier steps, which need
          // more than one.
          if (FilterResource_GetCount(inList3) >= 1)
            createResource = inList3[faceID][0];
          else
            createResource = inList2[faceID][0];
        }
        else
          createResource = FilterResource_GetCount(inList2) != 1 ? inList1[faceID][0] : inList2[faceID][0];
      }
      else
        createResource = FilterResource_GetCount(inList1) != 1 ? res[faceID][0] : inList1[faceID][0];
      // A count of zero after the picture filter falls back to the unfiltered res.
      return createResource;
    }

    internal static CreateResource FilterResource_GetOneCreateResourceSameDateWithFavorite(
      Dictionary<int, List<CreateResource>> res,
      int faceID,
      int folderID)
    {
      CreateResource createResource = new CreateResource();
      // Favorites come first. With several favorites the face chain picks among them. With none,
      // it picks among all items.
      Dictionary<int, List<CreateResource>> inList = FilterResource_SelectWithFavorite(res);
      if (FilterResource_GetCount(inList) > 1)
      {
        createResource = FilterResource_GetOneCreateResourceSameDate(inList, faceID, folderID);
      }
      else if (FilterResource_GetCount(inList) == 1)
      {
        // Exactly one favorite is taken directly from the faceID list.
        createResource = inList[faceID][0];
      }
      else
      {
        createResource = FilterResource_GetOneCreateResourceSameDate(res, faceID, folderID);
      }
      return createResource;
    }

    /// <summary>
    /// Produces one pick per run of consecutive items sharing a calendar day, per key. Runs are
    /// consecutive only, so the input should be date-sorted. Unsorted input with days A, B, A gives
    /// three picks.
    /// </summary>
    internal static Dictionary<int, List<CreateResource>> FilterResource_SelectOneADay(
      Dictionary<int, List<CreateResource>> res,
      int folderID)
    {
      Dictionary<int, List<CreateResource>> sameDayMap = new Dictionary<int, List<CreateResource>>();
      Dictionary<int, List<CreateResource>> picksMap = new Dictionary<int, List<CreateResource>>();
      string previousDay = null;
      foreach (KeyValuePair<int, List<CreateResource>> keyValuePair in res)
      {
        int count = keyValuePair.Value.Count;
        previousDay = null;
        List<CreateResource> sameDay = new List<CreateResource>();
        List<CreateResource> picks = new List<CreateResource>();
        for (int index = 0; index < count; ++index)
        {
          CreateResource createResource = keyValuePair.Value[index];
          string day;
          // All items dated before 1900 share the single label "No Date Taken", so they form one
          // run when they are adjacent.
          if (createResource.Record.DateTaken.Year >= 1900)
          {
            day = string.Format("{0}/{1}/{2}", createResource.Record.DateTaken.Year, createResource.Record.DateTaken.Month, createResource.Record.DateTaken.Day);
          }
          else
            day = "No Date Taken";
          // The first item of each key starts the first run.
          if (previousDay == null)
            previousDay = day;
          if (day == previousDay)
          {
            sameDay.Add(createResource);
          }
          else
          {
            // The live sameDay list is stored, and the pick is made before it is cleared below, so
            // the pick reads the full run.
            sameDayMap[keyValuePair.Key] = sameDay;
            // sameDayMap keeps the entries of earlier keys. Those lists were cleared
            // at the end of their own pass, so they add nothing to the counts made by the
            // selection.
            CreateResource sameDateWithFavorite = FilterResource_GetOneCreateResourceSameDateWithFavorite(sameDayMap, keyValuePair.Key, folderID);
            picks.Add(sameDateWithFavorite);
            // The run's list is reused: it is cleared and seeded with the item that began the new
            // day.
            sameDay.Clear();
            sameDay.Add(createResource);
            previousDay = day;
          }
        }
        // The last run has no following day to trigger it, so it is flushed here.
        if (sameDay.Count > 0)
        {
          sameDayMap[keyValuePair.Key] = sameDay;
          CreateResource sameDateWithFavorite = FilterResource_GetOneCreateResourceSameDateWithFavorite(sameDayMap, keyValuePair.Key, folderID);
          picks.Add(sameDateWithFavorite);
          sameDay.Clear();
        }
        // Each key maps to its picks in run order, one per day run.
        picksMap[keyValuePair.Key] = picks;
      }
      return picksMap;
    }

    /// <summary>
    /// Gives the same total as FilterResource_GetCount: the item count summed over every key.
    /// </summary>
    internal static int GetResourceCount(Dictionary<int, List<CreateResource>> res)
    {
      int total = 0;
      foreach (KeyValuePair<int, List<CreateResource>> keyValuePair in res)
      {
        int count = keyValuePair.Value.Count;
        total += count;
      }
      return total;
    }
}
