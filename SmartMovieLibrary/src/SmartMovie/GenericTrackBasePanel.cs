/*
 * Lays out the clips of one track of a sequence and keeps them in step with the sequence model's
 * view-refresh notifications. Refresh is subscribed to the model's ViewRefreshEvent only while the
 * panel is loaded and has a TrackStructure, and the subscription moves when SequenceModel changes.
 * Each refresh caches the track at TrackStructure.TrackIndex and checks whether the change infos
 * touch that track. It then either redraws at once or marks itself dirty and waits until the
 * document stops simulating. Children implementing IBasicControlInfo receive the model, the cached
 * track and the stored change infos.
 */
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Timers;

namespace SmartMovie
{
    public class GenericTrackBasePanel : GenericPanel
    {
        // Control behavior for its kids.
        public static readonly DependencyProperty IsListenToSimulationProperty =
            DependencyProperty.Register("IsListenToSimulation", typeof(bool), 
                                        typeof(GenericTrackBasePanel),
                                        new UIPropertyMetadata(true));

        /// <summary>
        /// Defaults to null; every change is routed through the virtual instance handler below, so
        /// subclasses can extend it.
        /// </summary>
        public static readonly DependencyProperty SequenceModelProperty =
            DependencyProperty.Register("SequenceModel", typeof(SequenceModel), typeof(GenericTrackBasePanel), 
                                        new UIPropertyMetadata(null, OnSequenceModelChanged));

        //这个变量视为Track缓存；如果存在的话，其结果和this.Sequence.GetTrack(this.TrackStructure.TrackIndex)是一样的。
        //
        private ITrack _track;

        //目前刷新来源中和本组件相关的变化信息。没有的话，这个成员为空。
        protected IList<ObjectChangedInfo> _changeInfos;

        //标脏变量，如果不是用于即时刷新，要等到wholesimulate end的时候才能刷新
        private bool _isDirty;

        protected ITrack Track
        {
            get
            {
                // The lookup runs only while the cache is empty. An out-of-range index leaves it
                // null, so the next access tries again.
                if ((_track == null) && (Sequence != null) && (TrackStructure != null))
                {
                    //在size==0的时候，Sequence.GetTrackCount() > TrackStructure.TrackIndex是无法满足的。但是Track还是取不出来。
                    if (Sequence.GetTrackCount() > TrackStructure.TrackIndex)
                    {
                        _track = Sequence.GetTrack(TrackStructure.TrackIndex);
                    }

                }
                return this._track;
            }
        }

        protected ISequence Sequence
        {
            get
            {
                if (SequenceModel != null)
                {
                    return SequenceModel.Sequence;
                }
                return null;
            }
        }

        public bool IsListenToSimulation
        {
            get { return (bool)GetValue(IsListenToSimulationProperty); }
            set { SetValue(IsListenToSimulationProperty, value); }
        }

        public SequenceModel SequenceModel
        {
            get { return (SequenceModel)GetValue(SequenceModelProperty); }
            set { SetValue(SequenceModelProperty, value); }
        }


        private static void OnSequenceModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The cast holds because the property is registered with this class as owner, so d is
            // this class or a subclass.
            GenericTrackBasePanel me = (GenericTrackBasePanel)d;
            me.OnSequenceModelChanged(e);
        }

        protected virtual void OnSequenceModelChanged(DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue != null)
            {
                // The handler is removed from the old model before the new one is wired, so one
                // panel never answers two models.
                DetachRefreshHandler(e.OldValue as SequenceModel);
            }
            if (e.NewValue != null)
            {
                AttachRefreshHandler(e.NewValue as SequenceModel);
                // Runs one pass against the new model with no change infos and no forcing, so
                // whether clips redraw depends on what RefreshDetection reports.
                Refresh(null, ViewChangeStates.notspecified, false);
            }
        }

        protected override void OnSingleLoaded()
        {
            base.OnSingleLoaded();

            // every time when loading the control, have to check if 
            // need to bind to the modle's view refresh event

            CheckRefreshHandler();

        }

        protected override void OnSingleUnloaded()
        {
            base.OnSingleUnloaded();
            // Only the subscription is dropped here; the next load re-attaches it through
            // CheckRefreshHandler if a TrackStructure is still set.
            DetachRefreshHandler(SequenceModel);
        }

        protected void AttachRefreshHandler(SequenceModel model)
        {
            if (model != null)
            {
                // Removing first means repeated attaches, from every load and every TrackStructure
                // change, leave a single subscription and not one per call.
                model.ViewRefreshEvent -= this.Refresh;
                model.ViewRefreshEvent += this.Refresh;
            }
        }

        protected void DetachRefreshHandler(SequenceModel model)
        {
            if (model != null)
            {
                model.ViewRefreshEvent -= this.Refresh;
            }
        }

        private void CheckRefreshHandler()
        {
            if (TrackStructure != null)
            {
                AttachRefreshHandler(SequenceModel);
            }
            else
            {
                DetachRefreshHandler(SequenceModel);
            }
        }

        protected override void OnTrackStructureChanged(DependencyPropertyChangedEventArgs e)
        {
            // The subscription is brought in line with the new TrackStructure before the base
            // class handles the change.
            CheckRefreshHandler();
            base.OnTrackStructureChanged(e);
        }

        protected void Refresh(IList<ObjectChangedInfo> changeInfos, ViewChangeStates viewChangeState, bool bForceRefresh)
        {
            // The cache is cleared before the early return, so a panel that lost its model or
            // structure keeps no track from an earlier sequence.
            _track = null;
            if (SequenceModel == null || TrackStructure == null || Sequence == null)
            {
                return;
            }

            _changeInfos = changeInfos;
            // The cache is filled before RefreshTrigger, since OnSetContainerProperties hands
            // _track to every clip; the Track getter leaves it null for an index out of range.
            _track = Track;

            //添加强制刷新的可能性
            bool bTrackChanged = RefreshDetection.IsTrackInChangedInfos(Sequence, changeInfos, TrackStructure, true);

            // True, the default, redraws on each relevant notification. False defers the redraw
            // through the dirty flag.
            if (IsListenToSimulation)
            {
                //出现了发生变化,或者要求强制刷新的情况,需要进行刷新
                if (bTrackChanged || bForceRefresh)
                {
                    RefreshTrigger(viewChangeState);
                }
            }
            else
            {
                //出现了发生变化
                if (bTrackChanged)
                {
                    // The flag persists across calls, so a change seen during simulation is
                    // remembered until a later state allows the redraw.
                    _isDirty = true;
                }

                if (_isDirty)
                {
                    // always refresh while getting refreshall command( new project, file opened...)
                    // refresh only in simulation end while getting refreash command (view change, clip paramter change...)
                    if (viewChangeState == ViewChangeStates.refreshall || 
                        viewChangeState != ViewChangeStates.documentSimulateStart
                        && viewChangeState != ViewChangeStates.documentSimulating)
                    {
                        _isDirty = false;
                        RefreshTrigger(viewChangeState);
                    }
                }
            }
        }

        protected override void RefreshClip(IBasicControlInfo clipInfo, bool isNativeChild)
        {
            // The third argument, in the slot where this panel's Refresh takes its force flag, is
            // true for non-native children, so they always refresh. Native children rely on the
            // change infos.
            clipInfo.Refresh(_changeInfos, ManualViewChangeState, !isNativeChild);
        }

        protected override void OnSetContainerProperties(FrameworkElement element, IReuseRequest request)
        {
            IBasicControlInfo clipInfo = element as IBasicControlInfo;
            if (clipInfo != null)
            {
                clipInfo.SequenceModel = this.SequenceModel;
                //不能无谓的遍历时间线，传进Track。不能只传track structure，需要计算时间坐标映射。
                clipInfo.Track = _track;
            }
        }

    }
}
