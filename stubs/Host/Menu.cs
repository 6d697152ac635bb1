// Stand-in for the host platform's web menu abstractions (not available here).
using Lordetro.Em2s.Application.Authorization;
using RallavikSystems.Em2s;

namespace Lordetro.Em2s.Application.Web.API.Abstractions.Menu;

/// <summary>Gives a module's entries of the host's menu.</summary>
public interface IMenuProvider
{
    Task<IReadOnlyList<MenuItemBase>> GetMenuItemsAsync();
}

public enum MenuCategory
{
    Core
}

public enum DeviceType
{
    Desktop,
    Mobile
}

/// <summary>What a menu item is built with; the stand-in's plain items need nothing from it.</summary>
public sealed class MenuItemBuildContext
{
    public MenuItemBuildContext(IServiceProvider serviceProvider)
    {
    }
}

/// <summary>A menu entry, holding every value its builder was given.</summary>
public abstract class MenuItemBase
{
    protected MenuItemBase(LocalizableString label, MenuCategory category)
    {
        this.Label = label;
        this.Category = category;
    }

    public LocalizableString Label { get; }

    public MenuCategory Category { get; }

    public string? Id { get; internal set; }

    public int? Order { get; internal set; }

    public string? IconCssClass { get; internal set; }

    public IReadOnlyList<ProfilePermission> ProfilesPermissions { get; internal set; } = [];
}

/// <summary>A menu entry that navigates to a route.</summary>
public sealed class MenuItemRouterLink : MenuItemBase
{
    private MenuItemRouterLink(LocalizableString label, MenuCategory category)
        : base(label, category)
    {
    }

    public string? RouterLink { get; internal set; }

    public static Builder Create(LocalizableString label, MenuItemBuildContext context, MenuCategory category)
    {
        return new Builder(new MenuItemRouterLink(label, category));
    }

    public sealed class Builder : MenuItemBuilder<MenuItemRouterLink, Builder>
    {
        internal Builder(MenuItemRouterLink item)
            : base(item)
        {
        }

        public Builder WithRouterLink(string routerLink)
        {
            this.Item.RouterLink = routerLink;
            return this;
        }
    }
}

/// <summary>A menu entry holding child entries.</summary>
public sealed class MenuItemGroup : MenuItemBase
{
    private readonly List<MenuItemBase> children = new();

    private MenuItemGroup(LocalizableString label, MenuCategory category)
        : base(label, category)
    {
    }

    public IReadOnlyList<MenuItemBase> Children => this.children;

    public IReadOnlyList<DeviceType> DeviceTypes { get; internal set; } = [];

    public static Builder Create(LocalizableString label, MenuItemBuildContext context, MenuCategory category)
    {
        return new Builder(new MenuItemGroup(label, category));
    }

    public sealed class Builder : MenuItemBuilder<MenuItemGroup, Builder>
    {
        internal Builder(MenuItemGroup item)
            : base(item)
        {
        }

        public Builder WithDeviceTypes(params DeviceType[] deviceTypes)
        {
            this.Item.DeviceTypes = deviceTypes;
            return this;
        }

        public Builder AddChild(MenuItemBase child)
        {
            this.Item.children.Add(child);
            return this;
        }
    }
}

/// <summary>Sets the values every kind of menu item has.</summary>
public abstract class MenuItemBuilder<TItem, TBuilder>
    where TItem : MenuItemBase
    where TBuilder : MenuItemBuilder<TItem, TBuilder>
{
    protected MenuItemBuilder(TItem item)
    {
        this.Item = item;
    }

    protected TItem Item { get; }

    public TBuilder WithId(string id)
    {
        this.Item.Id = id;
        return (TBuilder)this;
    }

    public TBuilder WithOrder(int order)
    {
        this.Item.Order = order;
        return (TBuilder)this;
    }

    public TBuilder WithIconCssClass(string iconCssClass)
    {
        this.Item.IconCssClass = iconCssClass;
        return (TBuilder)this;
    }

    public TBuilder WithProfilesPermissions(params ProfilePermission[] permissions)
    {
        this.Item.ProfilesPermissions = permissions;
        return (TBuilder)this;
    }

    public TItem Build()
    {
        return this.Item;
    }
}
