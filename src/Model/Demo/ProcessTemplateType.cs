/*
 * Names the process template kinds; Unknown, listed first, is the default value.
 */
using System.Windows;

namespace ScrumBoard.Model.Demo
{
    enum ProcessTemplateType
    {
        Unknown,
        Agile,
        Scrum
    }
}
