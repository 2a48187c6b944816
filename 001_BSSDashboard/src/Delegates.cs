/*
 * Shared delegate types for parameterless, single-object, object-array and item-with-progress
 * callbacks.
 */
using System;
using System.Windows;

namespace BSSDashboard
{
    public delegate void SimpleDelegate();
    public delegate void ParamDelegate(Object paramArray);
    public delegate void ParamArrayDelegate(Object[] paramArray);
    public delegate void ProgressDelegate(int item, double current);
}
