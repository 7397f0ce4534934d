/*
 * Groups the action, controller and route values for a link's routing.
 */
using System;

namespace FenneNix
{
    public class RouteInfo
    {
        public string Action { get; set; }
        public string Controller { get; set; }
        public object RouteValues { get; set; }
    }
}
