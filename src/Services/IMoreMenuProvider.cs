/*
 * Declares one method that returns the menu items a provider supplies.
 */
using PrireTix.Models;
using System.Collections.Generic;

namespace PrireTix.Services
{
    public interface IMoreMenuProvider
    {
        List<MenuItemModel> GetMenuItems();
    }
}
