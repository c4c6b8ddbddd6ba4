/*
 * Exposes library state as a property-changing model: a write-only filter result, int-keyed lists
 * of uint ids for selected, shown and timeline-used files, the selected record and extra player
 * content. Its events cover pre-deletion checks, create and modify commands, create-mode refresh
 * and face groups.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace SmartMovie
{
    public interface ILibraryModel : IPublicInterface, IModel, INotifyPropertyChanged
    {
        List<uint> FilterResult { set; }
        Dictionary<int, List<uint>> SelectedFilesInGroups { get; }
        Dictionary<int, List<uint>> DisplayResult { get; }
        Dictionary<int, List<uint>> UsedFilesInTLDic { get; }
        DbFileRecord SelectedFile { get; set; }
        PlayerAdditionContentParameter AdditionContent { get; }
        List<uint> UsedInTLList { get; set; }
        void RefreshUsedList();
        void UpdateCreateButton();
        void ClearSelected();

        /// <summary>
        /// Same signature as ITimelineModel.PreDeleteDBItems, so that method can be attached here
        /// as a handler.
        /// </summary>
        event PreDeleteDBItemsEventHandler PreDeleteDBItemsEvent;
        event CreateCommandEventHandler CreateCommandEvent;
        event CreateCommandEventHandler ModifyCommandEvent;
        event RefreshCreateModeEventHandler RefreshCreateModeEvent;
        event GenerateFaceGroupEventHandler GenerateFaceGroupEvent;
    }
}
