/*
 * Works out the new start and span of a one-dimensional view zoomed around an anchor, keeping it
 * inside a range and no shorter than a minimum span. The constructor or SetBoundaries sets those
 * limits, and PrepareZoom records the view before zooming and derives how the anchor splits it.
 * Each public ZoomBy method runs a core calculation that ApplyBoundaries clamps or rejects; in
 * AutoAdjustMode a rejected result gets one retry with recomputed input, and ValidateResult
 * decides success. CalcLogViewportSizeDiff is static and uses none of this state.
 */
using System;
using System.Linq;

namespace SmartMovie
{
    /*  Class ZoomCalculator  */
    public class ZoomCalculator
    {
        /// <summary>
        /// Names the limit ApplyBoundaries could not meet; the ZoomBy methods pick their retry
        /// input from it.
        /// </summary>
        private enum BoundaryViolation
        {
            None, // no boundary is violated
            MinViewSpan, // MinViewSpan is violated
            RangeStart, // RangeStart is violated
            RangeEnd    // RangeEnd is violated
        }

        #region Constant Define
        /// <summary>
        /// For float calculation
        /// </summary>
        private const double EPSILON = 0.0000000000002220446049250313; // double.Epsilon is too strict.
        #endregion

        #region Field
        /// <summary>
        /// Limits applied by ApplyBoundaries; the defaults, infinite range and zero minimum span,
        /// leave every view allowed.
        /// </summary>
        private double _rangeStart;
        private double _rangeEnd;
        private double _minViewSpan;

        /// <summary>
        /// Set by CalculateZoomingProperties from the prepared view: for start 10, span 20 and
        /// anchor 15, left is 5, right is 15 and the ratio is 1/3.
        /// </summary>
        private double _aspectRatio; // aspectRatio = _leftAspect / _rightAspect
        private double _leftAspect; // aspect left to anchor point while the view is zooming
        private double _rightAspect; // aspect right to anchor point while the view is zooming

        /// <summary>
        /// When true, ApplyBoundaries reports a range violation instead of moving or cutting the
        /// view, which would shift the anchor's place in it.
        /// </summary>
        private bool _bForceKeepAnchor;
        #endregion

        #region Property
        /// <summary>
        /// True by default; allows the single corrective retry in each ZoomBy method.
        /// </summary>
        public bool AutoAdjustMode { get; set; }

        /// <summary>
        /// View start value before zooming
        /// </summary>
        public double PreViewStartValue { get; private set; }

        /// <summary>
        /// View span before zooming
        /// </summary>
        public double PreViewSpan { get; private set; }

        /// <summary>
        /// Anchor of zooming operation
        /// </summary>
        public double ZoomingAnchor { get; private set; }

        /// <summary>
        /// StartAspectRate = 1 / (1 + _aspectRatio)
        /// </summary>
        public double StartAspectRate { get; private set; }

        /// <summary>
        /// end rate = 1 - start rate
        /// ZoomingResult.ZoomedViewStart = PreViewStartValue - (ZoomingResult.ZoomedViewSpan - PreViewSpan) * EndAspectRate
        /// </summary>
        public double EndAspectRate { get; private set; }

        #endregion

        #region CTOR Region

        public ZoomCalculator(double rangeStart = double.NegativeInfinity, double rangeEnd = double.PositiveInfinity, double minViewSpan = 0.0)
        {
            // Both rates stay NaN until PrepareZoom finds the anchor strictly inside the view.
            this.StartAspectRate = double.NaN;
            this.EndAspectRate = double.NaN;

            this.AutoAdjustMode = true;
            this.SetBoundaries(rangeStart, rangeEnd, minViewSpan);
        }

        #endregion

        #region Method Region

        /// <summary>
        /// Calculate zooming properties
        /// </summary>
        private void CalculateZoomingProperties()
        {
            _leftAspect = this.ZoomingAnchor - this.PreViewStartValue;
            _rightAspect = this.PreViewStartValue + this.PreViewSpan - this.ZoomingAnchor;
            _aspectRatio = _leftAspect / _rightAspect;

            // An anchor at, before or beyond an edge leaves no proportional split, so both rates
            // become NaN and the core methods keep that edge fixed instead.
            if (DoubleUtil.LessThanOrClose(_leftAspect, EPSILON) || DoubleUtil.LessThanOrClose(_rightAspect, EPSILON))
            {
                this.StartAspectRate = double.NaN;
                this.EndAspectRate = double.NaN;
                return;
            }

            // StartAspectRate is right/(left+right) and EndAspectRate is left/(left+right), the
            // anchor's fraction of the span from the start: with left 5 and right 15 they are 0.75
            // and 0.25.
            this.StartAspectRate = 1.0 / (1.0 + _aspectRatio);
            this.EndAspectRate = 1.0 / (1.0 + (1.0 / _aspectRatio));
        }

        /// <summary>
        /// Set zooming range's boundaries
        /// </summary>
        /// <param name="startBoundary"></param>
        /// <param name="endBoundary"></param>
        /// <param name="minTimespan"></param>
        public void SetBoundaries(Double startBoundary = double.NegativeInfinity, Double endBoundary = double.PositiveInfinity, Double minTimespan = 0.0)
        {
            _rangeStart = startBoundary;
            _rangeEnd = endBoundary;
            _minViewSpan = minTimespan;
        }

        /// <summary>
        /// Must call this method to invole ZoomBy* methods!
        /// </summary>
        /// <param name="viewStartValue"></param>
        /// <param name="viewSpan"></param>
        /// <param name="zoomingAnchor"></param>
        /// <param name="bForceKeepAnchor"></param>
        public void PrepareZoom(Double viewStartValue, Double viewSpan, Double zoomingAnchor, Boolean bForceKeepAnchor = false)
        {
            // Each ZoomBy call works from these stored values, not from the previous result, so
            // successive calls are all relative to the same prepared view.
            this.PreViewStartValue = viewStartValue;
            this.PreViewSpan = viewSpan;
            this.ZoomingAnchor = zoomingAnchor;
            _bForceKeepAnchor = bForceKeepAnchor;

            CalculateZoomingProperties();
        }

        /// <summary>
        /// Apply zooming range's boundaries
        /// </summary>
        /// <param name="viewStart"></param>
        /// <param name="viewSpan"></param>
        /// <param name="bForceKeepAnchor"></param>
        /// <returns>BoundaryViolation.None: boundaries ok
        ///          otherwise: the boundary violated</returns>
        private BoundaryViolation ApplyBoundaries(ref Double viewStart, ref Double viewSpan, Boolean bForceKeepAnchor)
        {
            if (viewStart < _rangeStart)
            {
                // An overshoot no larger than EPSILON is treated as rounding and snapped to the
                // boundary, even when the anchor must be kept.
                if (DoubleUtil.LessThanOrClose(_rangeStart - viewStart, EPSILON))
                {
                    viewStart = _rangeStart;
                }
                else
                {
                    if (bForceKeepAnchor)
                    {
                        return BoundaryViolation.RangeStart;
                    }
                    else
                    {
                        // Cuts off the part before the range and keeps the view's end: range start
                        // 0, view start -5 and span 30 become start 0 and span 25.
                        viewSpan = viewSpan - (_rangeStart - viewStart);
                        viewStart = _rangeStart;
                    }
                }
            }

            if (viewStart + viewSpan > _rangeEnd)
            {
                if (DoubleUtil.LessThanOrClose(viewStart + viewSpan - _rangeEnd, EPSILON))
                {
                    viewSpan = _rangeEnd - viewStart;
                }
                else
                {
                    if (bForceKeepAnchor)
                    {
                        return BoundaryViolation.RangeEnd;
                    }
                    else
                    {
                        // Cuts off the overhang and keeps the start: range end 100, start 80 and
                        // span 30 give span 20 and start 80 again.
                        viewSpan = viewSpan - (viewStart + viewSpan - _rangeEnd);
                        viewStart = _rangeEnd - viewSpan;
                    }
                }
            }

            // A span short of the minimum by more than EPSILON is reported whether or not the
            // anchor is forced; a nearly short one is raised to the minimum.
            if (DoubleUtil.LessThan(viewSpan - _minViewSpan, -EPSILON))
            {
                return BoundaryViolation.MinViewSpan;
            }
            else
            {
                viewSpan = Math.Max(_minViewSpan, viewSpan);
            }

            // Keeps the end inside the range after the span was raised to the minimum; if the
            // minimum is wider than the range, the range start wins.
            viewStart = Math.Max(_rangeStart, Math.Min(viewStart, _rangeEnd - viewSpan));

            return BoundaryViolation.None;
        }

        private Boolean ValidateResult(double zoomedViewStart, double zoomedViewSpan, BoundaryViolation violation)
        {
            // Success needs both no violation and numeric results; NaN can come from NaN aspect
            // rates used in the calculation.
            Boolean bResult = (violation == BoundaryViolation.None);
            if (bResult)
            {
                if (Double.IsNaN(zoomedViewStart) || Double.IsNaN(zoomedViewSpan))
                {
                    bResult = false;
                }
            }

            return bResult;
        }

        private BoundaryViolation ZoomByFactorCore(double factor, out double zoomedViewStart, out double zoomedViewSpan)
        {
            // Anchor at or before the start keeps the start while the span scales; at or after the
            // end, the next branch keeps the end.
            if (DoubleUtil.LessThanOrClose(_leftAspect, EPSILON))
            {
                // keep left
                zoomedViewSpan = this.PreViewSpan * factor;
                zoomedViewStart = this.PreViewStartValue;
            }
            else if (DoubleUtil.LessThanOrClose(_rightAspect, EPSILON))
            {
                // keep right
                zoomedViewSpan = this.PreViewSpan * factor;
                zoomedViewStart = this.PreViewStartValue - (zoomedViewSpan - this.PreViewSpan);
            }
            else
            {
                // proportional
                zoomedViewSpan = this.PreViewSpan * factor;
                // Keeps the anchor at the same fraction of the view: start 10, span 20,
                // EndAspectRate 0.25 and factor 2 give span 40 and start 5, with anchor 15 still a
                // quarter in.
                zoomedViewStart = this.PreViewStartValue - (zoomedViewSpan - this.PreViewSpan) * this.EndAspectRate;
            }

            return ApplyBoundaries(ref zoomedViewStart, ref zoomedViewSpan, _bForceKeepAnchor);
        }

        public Boolean ZoomByFactor(double factor, out double zoomedViewStart, out double zoomedViewSpan)
        {
            BoundaryViolation violation = ZoomByFactorCore(factor, out zoomedViewStart, out zoomedViewSpan);
            // One retry only; if the recomputed input still violates a limit, that violation makes
            // the call return false.
            if (violation != BoundaryViolation.None && this.AutoAdjustMode)
            {
                switch (violation)
                {
                    case BoundaryViolation.MinViewSpan:
                        factor = _minViewSpan / this.PreViewSpan;
                        break;
                    case BoundaryViolation.RangeStart:
                        // Solves the proportional start formula for a start equal to the range
                        // start: with range start 0, start 10, span 20 and EndAspectRate 0.25,
                        // factor is 3, giving span 60 and start 0.
                        factor = (this.PreViewStartValue - _rangeStart) / (this.EndAspectRate * this.PreViewSpan) + 1.0;
                        break;
                    case BoundaryViolation.RangeEnd:
                        // Solves for the new view end landing on the range end: range end 40,
                        // start 10, span 20 and EndAspectRate 0.25 give factor 5/3, span about
                        // 33.3 and start about 6.7.
                        factor = (_rangeEnd - this.PreViewStartValue - this.PreViewSpan * this.EndAspectRate) / (this.PreViewSpan * (1.0 - this.EndAspectRate));
                        break;
                }
                violation = ZoomByFactorCore(factor, out zoomedViewStart, out zoomedViewSpan);
            }

            return ValidateResult(zoomedViewStart, zoomedViewSpan, violation);
        }

        private BoundaryViolation ZoomByViewStartDiffCore(double diff, out double zoomedViewStart, out double zoomedViewSpan)
        {
            if (DoubleUtil.LessThanOrClose(_leftAspect, EPSILON))
            {
                // keep left
                zoomedViewStart = this.PreViewStartValue;
                zoomedViewSpan = this.PreViewSpan - diff;
            }
            else if (DoubleUtil.LessThanOrClose(_rightAspect, EPSILON))
            {
                // keep right
                zoomedViewStart = this.PreViewStartValue + diff;
                zoomedViewSpan = this.PreViewSpan - diff;
            }
            else
            {
                // proportional
                zoomedViewStart = this.PreViewStartValue + diff;
                // A positive diff moves the start right and shrinks the span by diff/EndAspectRate
                // so the anchor keeps its fraction: start 10, span 20, EndAspectRate 0.25 and diff
                // 2 give start 12 and span 12.
                zoomedViewSpan = this.PreViewSpan - diff / this.EndAspectRate;
            }

            return ApplyBoundaries(ref zoomedViewStart, ref zoomedViewSpan, _bForceKeepAnchor);
        }

        public Boolean ZoomByViewStartDiff(double diff, out double zoomedViewStart, out double zoomedViewSpan)
        {
            BoundaryViolation violation = ZoomByViewStartDiffCore(diff, out zoomedViewStart, out zoomedViewSpan);
            if (violation != BoundaryViolation.None && this.AutoAdjustMode)
            {
                switch (violation)
                {
                    case BoundaryViolation.MinViewSpan:
                        // Scaled by EndAspectRate the proportional span becomes exactly the
                        // minimum; when the rate is NaN the unscaled diff does the same for the
                        // edge cases.
                        diff = this.PreViewSpan - _minViewSpan;
                        if (!Double.IsNaN(this.EndAspectRate))
                        {
                            diff *= this.EndAspectRate;
                        }
                        break;
                    case BoundaryViolation.RangeStart:
                        diff = (this.PreViewStartValue - _rangeStart) * this.EndAspectRate;
                        break;
                    case BoundaryViolation.RangeEnd:
                        diff = (this.PreViewStartValue + this.PreViewSpan - _rangeEnd) * this.EndAspectRate;
                        break;
                }
                violation = ZoomByViewStartDiffCore(diff, out zoomedViewStart, out zoomedViewSpan);
            }

            return ValidateResult(zoomedViewStart, zoomedViewSpan, violation);
        }

        private BoundaryViolation ZoomByViewEndDiffCore(double diff, out double zoomedViewStart, out double zoomedViewSpan)
        {
            if (DoubleUtil.LessThanOrClose(_leftAspect, EPSILON))
            {
                // keep left
                zoomedViewStart = this.PreViewStartValue;
                zoomedViewSpan = this.PreViewSpan + diff;
            }
            else if (DoubleUtil.LessThanOrClose(_rightAspect, EPSILON))
            {
                // keep right
                zoomedViewStart = this.PreViewStartValue - diff;
                zoomedViewSpan = this.PreViewSpan + diff;
            }
            else
            {
                // proportional
                zoomedViewStart = this.PreViewStartValue - diff * _aspectRatio;
                // A positive diff moves the end right: with start 10, span 20, ratio 1/3 and
                // StartAspectRate 0.75, diff 3 gives start 9 and span 24, so the end goes from 30
                // to 33 and anchor 15 stays a quarter in.
                zoomedViewSpan = this.PreViewSpan + diff / this.StartAspectRate;
            }

            return ApplyBoundaries(ref zoomedViewStart, ref zoomedViewSpan, _bForceKeepAnchor);
        }

        public Boolean ZoomByViewEndDiff(double diff, out double zoomedViewStart, out double zoomedViewSpan)
        {
            BoundaryViolation violation = ZoomByViewEndDiffCore(diff, out zoomedViewStart, out zoomedViewSpan);
            if (violation != BoundaryViolation.None && this.AutoAdjustMode)
            {
                switch (violation)
                {
                    case BoundaryViolation.MinViewSpan:
                        // Scaled by StartAspectRate the proportional span becomes exactly the
                        // minimum; with a NaN rate the unscaled diff does it for the edge cases.
                        diff = _minViewSpan - this.PreViewSpan;
                        if (!Double.IsNaN(this.StartAspectRate))
                        {
                            diff *= this.StartAspectRate;
                        }
                        break;
                    case BoundaryViolation.RangeStart:
                        diff = (_rangeStart - this.PreViewStartValue) * this.StartAspectRate;
                        break;
                    case BoundaryViolation.RangeEnd:
                        diff = (_rangeEnd - this.PreViewStartValue - this.PreViewSpan) * this.StartAspectRate;
                        break;
                }
                violation = ZoomByViewEndDiffCore(diff, out zoomedViewStart, out zoomedViewSpan);
            }

            return ValidateResult(zoomedViewStart, zoomedViewSpan, violation);
        }

        /// <summary>
        /// Calculates how much the viewport span changes for the given difference on a logarithmic scale,
        /// clamped to the minimum and maximum viewport.
        /// </summary>
        public static double CalcLogViewportSizeDiff(double viewportSpan, double diffValue, double rangeMaximum, double minViewport, double maxViewport)
        {
            var viewSpanValue = viewportSpan;
            var rangeMaxValue = rangeMaximum;
            var exponentIndexed = 1.0;
            // Halves the band top until half of it is no longer above the current span, dividing
            // the step weight by 1.3 per halving; for maximum 100 and span 20 the band top ends at
            // 25 with weight 1/1.69.
            while (rangeMaxValue / 2.0 > viewportSpan)
            {
                rangeMaxValue = rangeMaxValue / 2.0;
                exponentIndexed /= 1.3;
            }
            // Spends diffValue in steps of at most the distance to the current band edge (top when
            // growing, half the top when shrinking), each scaled by the band's weight, until
            // almost nothing is left or the span leaves the allowed viewport range.
            while (Math.Abs(diffValue) > 0.01 && viewSpanValue >= minViewport && viewSpanValue <= maxViewport)
            {
                var remnantDiff = diffValue > 0.0 ? rangeMaxValue - viewSpanValue : rangeMaxValue / 2.0 - viewSpanValue;
                viewSpanValue += Math.Abs(diffValue) < Math.Abs(remnantDiff) ? diffValue * exponentIndexed : remnantDiff * exponentIndexed;
                diffValue -= Math.Abs(diffValue) < Math.Abs(remnantDiff) ? diffValue : remnantDiff;
                // Moves to the next band, doubled with weight times 1.3 while growing or halved
                // with weight divided by 1.3 otherwise, but only while the band is above the
                // minimum viewport.
                if (rangeMaxValue > minViewport)
                {
                    exponentIndexed = diffValue > 0.0 ? exponentIndexed * 1.3 : exponentIndexed / 1.3;
                    rangeMaxValue = diffValue > 0.0 ? rangeMaxValue * 2.0 : rangeMaxValue / 2.0;
                }
            }
            // Continuing the example with diff 10 and a small minimum: a step of 5 at weight about
            // 0.59, then 5 at about 0.77, bring the span to about 26.8, so about 6.8 is returned.
            viewSpanValue = Math.Min(maxViewport, Math.Max(minViewport, viewSpanValue));
            return viewSpanValue - viewportSpan;
        }
        #endregion
    }
}
