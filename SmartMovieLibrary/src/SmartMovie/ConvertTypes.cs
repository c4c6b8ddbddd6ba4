/*
 * Static helpers that turn native values into managed ones and back: time pointers, GUIDs, BSTR
 * strings and several enumerations. The enum conversions map the members they know one to one and
 * return a None value or drop unknown bits for anything else, so they never throw. The pointer
 * helpers read from or write into memory the caller supplies. StringToBSTR allocates a BSTR that
 * the caller then owns.
 */
using System;
using System.CodeDom;
using System.Runtime.InteropServices;

namespace SmartMovie {
  public unsafe class ConvertTypes {

    unsafe public static MTime To_MTime(vfcore.mtime *t) {
      // Only an assigned native time is read as seconds; any other goes to the shared Unassigned
      // value.
      if (Module1.IsTimeAssigned(t)) {
        return new MTime(Module1.GetTimeSeconds(t));
      }
      else {
        return MTime.Unassigned;
      }
    }

    unsafe public static void GuidToGUID(Guid g, _GUID *guid) {
      byte[] bytes = g.ToByteArray();
      var dest = (System.IntPtr)guid;
      // Guid.ToByteArray always gives 16 bytes in the Guid's own field layout, and they are copied
      // unchanged, so the target must have room for 16 bytes.
      Marshal.Copy(bytes, 0, dest, 16);
    }

    unsafe public static ushort* StringToBSTR(string str) {
      // Marshal.StringToBSTR allocates a new BSTR, and the caller must release it with
      // Marshal.FreeBSTR.
      return (ushort*)Marshal.StringToBSTR(str).ToPointer();
    }

    unsafe public static string BSTRToString(ushort** @string) {
      // The string is read up to the first null character, and the BSTR itself is neither changed
      // nor freed.
      return new string((char*)*@string);
    }

    public static eSourceCategory Convert(SourceCategories sourceCategories) {

      eSourceCategory categoryCombination = 0x00;
      // Only bits 0x1, 0x2 and 0x4 are mapped, and any other bits are dropped. For example, 0x5
      // maps to Video | Virtual.
      if ((sourceCategories & SourceCategories.Video) == SourceCategories.Video) {
        categoryCombination |= eSourceCategory.SourceCategory_Video;
      }
      if ((sourceCategories & SourceCategories.Audio) == SourceCategories.Audio) {
        categoryCombination |= eSourceCategory.SourceCategory_Audio;
      }
      if ((sourceCategories & SourceCategories.Virtual) == SourceCategories.Virtual) {
        categoryCombination |= eSourceCategory.SourceCategory_Virtual;
      }
      return categoryCombination;
    }

    /// <summary>
    /// Only Rec and RecLimit are mapped, and every other eTrimType value yields TrimType.None.
    /// </summary>
    public static TrimType ConvertTrimType(eTrimType trimType) {
      switch (trimType) {
        case eTrimType.TrimType_Rec:
          return TrimType.Rec;
        case eTrimType.TrimType_RecLimit:
          return TrimType.RecLimit;
        default:
          return TrimType.None;
      }
    }

    public static ObjectChangeType Convert(eObjectChangeType changeType) {
      switch (changeType) {
        case eObjectChangeType.ObjectChange_Added:
          return ObjectChangeType.Added;
        case eObjectChangeType.ObjectChange_Deleted:
          return ObjectChangeType.Deleted;
        case eObjectChangeType.ObjectChange_Modified:
          return ObjectChangeType.Modified;
        case eObjectChangeType.ObjectChange_DependentModified:
          return ObjectChangeType.DependentModified;
        default:
          return ObjectChangeType.None;
      }
    }

    /// <summary>
    /// A player back at ready after a range counts as stopped; a closed one has no status.
    /// </summary>
    public static PlayerStatus ConvertPlayerType(SmartPlayer.EPlayerStatus status) {
      switch (status) {
        case SmartPlayer.EPlayerStatus.PLAYER_LOADING:
          return PlayerStatus.PS_Loading;
        case SmartPlayer.EPlayerStatus.PLAYER_READY:
          return PlayerStatus.PS_Stop;
        case SmartPlayer.EPlayerStatus.PLAYER_PLAYING:
          return PlayerStatus.PS_Play;
        case SmartPlayer.EPlayerStatus.PLAYER_PAUSED:
          return PlayerStatus.PS_Pause;
        case SmartPlayer.EPlayerStatus.PLAYER_PLAY_FINISH:
          return PlayerStatus.PS_Finish;
        default:
          return PlayerStatus.PS_None;
      }
    }

    /// <summary>
    /// The class holds only static members, so the private constructor stops it from being
    /// instantiated.
    /// </summary>
    private ConvertTypes() {
    }
  }

  class GuidConverter {
    public static unsafe _GUID GuidToGUID(Guid g) {
      _GUID guid;
      // The target is a stack local, so its address can be passed without pinning, and all 16
      // bytes are filled before the copy is returned.
      ConvertTypes.GuidToGUID(g, &guid);
      return guid;
    }
  }
}
