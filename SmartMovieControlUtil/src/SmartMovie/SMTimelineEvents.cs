/*
 * Delegates for import progress, pre-delete checks with a ref intersect list, border refresh after
 * clip deletion, cut-clip list refresh and create-mode refresh; all but the two import ones return
 * bool.
 */
using System.Collections.Generic;

namespace SmartMovie
{
    public delegate void ImportProgressEventHandler(ImportProgressEventArgs args);
    public delegate void ImportSmartProgressEventHandler(ImportSmartProgressEventArgs args);
    public delegate bool PreDeleteDBItemsEventHandler(List<uint> deleteList, ref List<uint> intersectList);
    public delegate bool RefreshBorderWhenDeleteClipEventHandler(uint trackIndex, List<uint> clipIndexs);
    public delegate bool RefreshCutClipListEventHandler(CutClipPos pos);
    public delegate bool RefreshCreateModeEventHandler(CreateModeEnum createMode);
}
