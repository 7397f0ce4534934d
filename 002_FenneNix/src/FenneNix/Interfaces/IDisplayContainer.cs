/*
 * Shape of a display container: its display order, its kind and its key.
 */
using System;

namespace FenneNix
{
    public interface IDisplayContainer
    {        
        int DisplayOrder { get; set; }
        DisplayContainerTypeEnum Type { get; set; }
        string Key { get; set; }
    }
}
