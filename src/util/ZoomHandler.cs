/*
 * Keeps the current zoom step and looks up its percentage in a fixed table that runs from step -7
 * (25) to step 9 (500). GetZoomLevel moves the step within -7 to 8 and reports whether it changed.
 * UpdateCurrentStep resyncs the step from a scale that was set elsewhere.
 */
using System;
using System.Collections.Generic;

namespace com.sap.nw.nwbc.browser.chromium.util
{
    //zoom steps in start ui & inline: -7 7
    //zoom steps in 'external' ui: -7 8
    internal class ZoomHandler
    {
        private readonly Dictionary<int, int> _stepsToScale;

        private int _currentStep;
        private int _minSteps = -7;
        private int _maxSteps = 8;

        public ZoomHandler()
        {
            _stepsToScale = new Dictionary<int, int>()
            {  {-7, 25}, {-6, 33}, {-5, 50}, {-4, 67}, {-3, 75}, {-2, 80}, {-1, 90}, {0, 100}, {1, 110}, {2, 125}, {3, 150}, {4, 175}, {5, 200}, {6, 250}, {7, 300}, {8, 400}, {9, 500}
            };
        }

        /// <summary>
        /// Applies one step in the given direction and stops at the limits. zoomScale always holds
        /// the scale of the resulting step; for example, Up at step 8 returns false and 400.
        /// </summary>
        public bool GetZoomLevel(ZoomDirection direction, out int zoomScale)
        {
            bool stateChanged = false;

            if( direction == ZoomDirection.Down)
            {
                if (_currentStep > _minSteps)
                {
                    stateChanged = true;
                    _currentStep--;
                }
            }

            if (direction == ZoomDirection.Up)
            {
                if (_currentStep < _maxSteps)
                {
                    stateChanged = true;
                    _currentStep++;
                }
            }

            if (direction == ZoomDirection.Reset)
            {
                if( _currentStep != 0)
                {
                    stateChanged = true;
                    _currentStep = 0;
                }
            }

            zoomScale = _stepsToScale[_currentStep];

            return stateChanged;
        }

        public void UpdateCurrentStep(int currentScale)
        {
            // figure out current step
            int result = _minSteps;
            // Counts the table scales, listed in ascending order, that are below the given scale,
            // so a value between two entries rounds up. For example, 120 passes 25 through 110 and
            // stops at 125, giving step 2.
            foreach (int scale in _stepsToScale.Values)
            {
                if ( scale >= currentScale)
                {
                    break;
                }

                result++;
            }

            // A scale above 400 would count past step 8; for example, 600 gives 10, which is
            // capped to 8.
            _currentStep = Math.Min(result, _maxSteps);
        }
    }
}
