/*
 * Lists two placements for a control resizer: Above and Below.
 */
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;

namespace MidaRo.FrontEnd.Common
{
    public enum ControlResizerPosition
    {
        Above,
        Below
    }
}
