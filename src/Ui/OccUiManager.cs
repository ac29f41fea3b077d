/*
 * Builds the control-panel navigation tree as nested OccUiNavigationItem nodes and returns it
 * wrapped in an OccUiNavigationSetting. The public entry point writes the fixed sections inline
 * and calls private helpers for the parts that vary. The per-site menus come from the site
 * manager, the mailbox list comes from the mail account manager, and the operations section comes
 * from a builder that performs no lookup. Every call creates new node objects, so one result does
 * not share nodes with another.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using TorroZo.Common.Messaging;
using TorroZo.Common.Ui.Occ;
using TorroZo.Core.Messaging;
using TorroZo.Core.Sites;

namespace TorroZo.Core.Ui;

/// <summary>
/// Holds no fields, and every member is static, so the result depends only on the arguments, the
/// configured operator account id and what the two managers return.
/// </summary>
public class OccUiManager
{
    /// <summary>
    /// The dashboard entry is always present. Every other section needs a positive accountId, and
    /// the operations section needs the operator's account id as well.
    /// </summary>
    public static async Task<OccUiNavigationSetting> GetUserNavigationSettingAsync(long userId, long accountId)
    {
        // The dashboard is a leaf node: Type "basic" with a Link. The section nodes added below
        // use Type "aside" and carry Children.
        var basicSetting = new OccUiNavigationSetting
        {
            Default = new()
            {
                new()
                {
                    Id = "dashboard"
                  , Title = "Dashboard"
                  , Type = "basic"
                  , Icon = "heroicons_outline:home"
                  , Link = "/ucp/dashboard"
                }
            }
        };
        // When the account id is positive, this block appends six top-level sections in a fixed
        // order: Web, Inventory, Customers, Marketing, Fulfillment, Account. Their display order
        // follows this order of Add calls.
        if (accountId > 0)
        {
            // The two awaits in this initializer run one after the other, sites first and then
            // mailboxes, before the Web node is added. An exception from either lookup is not
            // caught here, so it propagates and no setting is returned. The Emails node always
            // gets at least its Settings child.
            basicSetting.Default.Add(new OccUiNavigationItem
            {
                Id = "web"
              , Title = "Web"
              , Type = "aside"
              , Icon = "heroicons_outline:globe"
              , Translate = "NAV.APPS.WEB.TITLE"
                , Children = new List<OccUiNavigationItem>()
                {
                          new OccUiNavigationItem
                          {
                              // The sites helper always returns a list, which is empty when the
                              // account has no sites. The Websites node therefore always appears,
                              // with Children that are possibly empty but never null.
                              Id = "websites"
                            , Title = "Websites"
                            , Type = "aside"
                            , Translate = "NAV.APPS.WEB.SITES.TITLE"
                            , Icon = "heroicons_outline:globe-alt"
                            , Children = await GetSiteOccUiNavigationItemsAsync(accountId)
                          }
                          , new OccUiNavigationItem
                            {
                                Id = "emails"
                              , Title = "Emails"
                              , Type = "aside"
                              , Icon = "heroicons_outline:mail"
                              , Children = await GetEmailAccountOccUiNavigationItemsAsync(userId, accountId)
                            }
                }
            });
            // A divider is a node that has only an Id and Type "divider", with no Title, Icon or
            // Link. In this section it separates the two stock links from the specifications link.
            basicSetting.Default.Add(new OccUiNavigationItem
            {
                Id = "inventory"
                , Title = "Inventory"
                , Type = "aside"
                , Icon = "heroicons_outline:cube"
                , Children = new List<OccUiNavigationItem>
                {
                    new OccUiNavigationItem
                    {
                        Id = "inventory-products"
                        , Title = "Products"
                        , Type = "basic"
                        , Translate = "NAV.APPS.INVENTORY.PRODUCTS.TITLE"
                        , Icon = "heroicons_outline:tag"
                        , Link = "/ucp/inventory/products"
                    },
                    new OccUiNavigationItem
                    {
                        Id = "inventory-stock"
                        , Title = "Stock Control"
                        , Type = "basic"
                        , Translate = "NAV.APPS.INVENTORY.INVENTORY"
                        , Icon = "heroicons_outline:clipboard"
                        , Link = "/ucp/inventory/stock-control"
                    },
                    new OccUiNavigationItem
                    {
                        Id = "inventory-divider"
                        , Type = "divider"
                    },
                    
                    new OccUiNavigationItem
                    {
                        Id = "inventory-specification"
                        , Title = "Product Specifications"
                        , Type = "basic"
                        , Translate = "NAV.APPS.INVENTORY.SPECIFICATION.TITLE"
                        , Icon = "heroicons_outline:template"
                        , Link = "/ucp/inventory/specifications"
                        
                    }
                    
                }
            });
            // The first child reuses the section's own translation key, NAV.APPS.CUSTOMERS.TITLE,
            // so the section header and its first link resolve to the same label.
            basicSetting.Default.Add(new OccUiNavigationItem
            {
                Id = "customers"
                , Title = "Customers"
                , Type = "aside"
                , Icon = "heroicons_outline:user-group"
                , Translate = "NAV.APPS.CUSTOMERS.TITLE"
                , Children = new List<OccUiNavigationItem>
                {
                    new OccUiNavigationItem
                    {
                        Id = "customers-customers"
                        , Title = "Customers"
                        , Type = "basic"
                        , Translate = "NAV.APPS.CUSTOMERS.TITLE"
                        , Icon = "heroicons_outline:users"
                        , Link = "/ucp/crm/customers"
                    },
                    new OccUiNavigationItem
                    {
                        Id = "customers-contacts"
                        , Title = "Contacts"
                        , Type = "basic"
                        , Translate = "NAV.APPS.CUSTOMERS.CONTACTS"
                        , Icon = "heroicons_outline:identification"
                        , Link = "/ucp/crm/contacts"
                    },
                    new OccUiNavigationItem
                    {
                        Id = "customers-divider"
                        , Type = "divider"
                    }
                    
                }
            });
            // Marketing has four links, then a divider, then email templates and settings. The
            // settings link uses the generic WORDS.SETTINGS key, as the fulfillment settings node
            // does.
            basicSetting.Default.Add(new OccUiNavigationItem
            {
                Id = "marketing"
              , Title = "Marketing"
              , Type = "aside"
              , Icon = "heroicons_outline:share"
              , Children = new List<OccUiNavigationItem>
              {
                  new OccUiNavigationItem
                  {
                      Id = "marketing-campaigns"
                      , Title = "Leads"
                      , Type = "basic"
                      , Translate = "NAV.APPS.MARKETING.CAMPAIGNS"
                      , Icon = "heroicons_outline:light-bulb"
                      , Link = "/ucp/marketing/campaigns"
                  }
                  ,
                  new OccUiNavigationItem
                  {
                      Id = "marketing-targets"
                      , Title = "Targets"
                      , Type = "basic"
                      , Translate = "NAV.APPS.MARKETING.TARGETS"
                      , Icon = "heroicons_outline:users"
                      , Link = "/ucp/marketing/targets"
                  }
                  ,
                  new OccUiNavigationItem
                  {
                      Id = "marketing-leads"
                      , Title = "Leads"
                      , Type = "basic"
                      , Translate = "NAV.APPS.MARKETING.LEADS"
                      , Icon = "heroicons_outline:phone-incoming"
                      , Link = "/ucp/marketing/leads"
                  }
                  ,
                  new OccUiNavigationItem
                  {
                      Id = "marketing-promotion"
                      , Title = "Promotions"
                      , Type = "basic"
                      , Translate = "NAV.APPS.MARKETING.PROMOTION.TITLE"
                      , Icon = "heroicons_outline:fire"
                      , Link = "/ucp/marketing/promotion"
                  },
                  new OccUiNavigationItem
                  {
                      Id = "marketing-divider"
                      , Type = "divider"
                  },
                  
                  new OccUiNavigationItem
                  {
                      Id = "marketing-emails"
                      , Title = "Emails"
                      , Type = "basic"
                      , Translate = "NAV.APPS.MARKETING.EMAIL.TEMPLATE"
                      , Icon = "mat_outline:attach_email"
                      , Link = "/ucp/marketing/emails"
                  },
                  new OccUiNavigationItem
                  {
                      Id = "marketing-settings"
                      , Title = "Settings"
                      , Type = "basic"
                      , Translate = "WORDS.SETTINGS"
                      , Icon = "heroicons_outline:cog"
                      , Link = "/ucp/marketing/settings"
                  }
              }
              
            });
            // Target-typed new() works here because Children and its elements are typed by the
            // property. The last child is itself an "aside" node with Children, which gives a
            // third menu level: Fulfillment, then Settings, then Shipping or Sales Channels.
            basicSetting.Default.Add(new OccUiNavigationItem
            {
                Id = "fulfillment"
                , Title = "Fulfillment"
                , Type = "aside"
                , Icon = "heroicons_outline:shopping-bag"
                , Translate = "NAV.APPS.FULFILLMENT.TITLE"
                , Children = new()
                {
                    new()
                    {
                        Id = "sales-orders-epos"
                        , Title = "Web ePOS"
                        , Type = "basic"
                        , Translate = "NAV.APPS.FULFILLMENT.SALES.EPOS"
                        , Icon = "heroicons_outline:shopping-bag"
                        , Link = "/ucp/fulfillment/epos"
                    },
                    new()
                    {
                        Id = "sales-orders"
                        , Title = "Sales Orders"
                        , Type = "basic"
                        , Translate = "NAV.APPS.FULFILLMENT.SALES.ORDERS"
                        , Icon = "heroicons_outline:document-report"
                        , Link = "/ucp/fulfillment/orders"
                    },
                    
                    new()
                    {
                        Id = "marketing-opportunities"
                        , Title = "Leads"
                        , Type = "basic"
                        , Translate = "NAV.APPS.MARKETING.OPPORTUNITIES"
                        , Icon = "heroicons_outline:light-bulb"
                        , Link = "/ucp/fulfillment/opportunities"
                    },
                    new()
                    {
                        Id = "sales-divider"
                        , Type = "divider"
                    },
                    new()
                    {
                        Id = "sales-settings"
                        , Title = "Settings"
                        , Type = "aside"
                        , Translate = "WORDS.SETTINGS"
                        , Icon = "heroicons_outline:cog"
                        , Children = new List<OccUiNavigationItem>
                        {
                            new()
                            {
                                // Both settings leaves use the same icon, so only their Id, Title,
                                // Translate and Link tell them apart.
                                Id = "shipping"
                                , Title = "Shipping"
                                , Type = "basic"
                                , Translate = "NAV.APPS.FULFILLMENT.SETTINGS.SHIPPING"
                                , Icon = "heroicons_outline:gift"
                                , Link = "/ucp/fulfillment/settings/shipping"
                            }
                            ,new()
                            {
                                Id = "sales-channels"
                                , Title = "Sales Channels"
                                , Type = "basic"
                                , Translate = "NAV.APPS.FULFILLMENT.SETTINGS.SALES_CHANNELS"
                                , Icon = "heroicons_outline:gift"
                                , Link = "/ucp/fulfillment/settings/sales-channels"
                            }
                        }
                        
                    }
                }
            });
            
            // Messages nests one level deeper, like the fulfillment settings. The section ends
            // with sign-out, whose Link is /sign-out rather than a /ucp path.
            basicSetting.Default.Add(new OccUiNavigationItem
            {
                Id = "accounts"
              , Title = "Account"
              , Type = "aside"
              , Translate = "NAV.APPS.ACCOUNT.SETTING.TITLE"
              , Icon = "heroicons_outline:user-circle"
                , Children = new List<OccUiNavigationItem>
                {
                    new()
                    {
                        Id = "accounts-settings"
                      , Title = "TorroZo Account"
                      , Type = "basic"
                      , Translate = "NAV.APPS.ACCOUNT.SETTING.ACCOUNT"
                      , Icon = "heroicons_outline:cog"
                      , Link = "/ucp/account/settings"
                    }
                    ,
                    new()
                    {
                        Id = "accounts-workflows"
                      , Title = "Workflows"
                      , Type = "basic"
                      , Translate = "NAV.APPS.ACCOUNT.SETTING.WORKFLOWS"
                      , Icon = "heroicons_outline:cog"
                      , Link = "/ucp/account/workflows"
                    }
                    ,
                    new()
                    {
                        Id = "accounts-messages"
                      , Title = "Messages"
                      , Type = "aside"
                      , Translate = "NAV.APPS.ACCOUNT.SETTING.MESSAGES.TITLE"
                      , Icon = "heroicons_outline:chat-alt-2"
                      , Children = new() {
                          new()
                          {
                              Id = "accounts-message-templates"
                            , Title = "Message Templates"
                            , Type = "basic"
                            , Translate = "NAV.APPS.ACCOUNT.SETTING.MESSAGES.TEMPLATES"
                            , Icon = "heroicons_outline:template"
                            , Link = "/ucp/account/messages/templates"
                          }
                      }
                    }
                    ,
                    new()
                    {
                        Id = "accounts-logout"
                      , Title = "Sign Out"
                      , Type = "basic"
                      , Translate = "NAV.LOGOUT"
                      , Icon = "heroicons_outline:logout"
                      , Link = "/sign-out"
                    }
                }
            });
        }

        // The accountId > 0 test also stops a configured operator id of 0 from matching a call
        // made with accountId 0. Such a call therefore never gets the operations section.
        if (accountId > 0 && accountId == OeCore.InstanceDefault.TorroZoAccountId)
        {
             // This is added after every other section, so Operations Centre is the last top-level
             // entry.
             basicSetting.Default.Add(await GetOccOperationsOccUiNavigationItemAsync());
        }
        
       // These assignments run only after every Add, so each alternative layout receives the
       // complete menu, including any operations section. All four layouts show the same
       // navigation.
       basicSetting.Compact = basicSetting.Default;
       basicSetting.Futuristic = basicSetting.Default;
       basicSetting.Horizontal = basicSetting.Default;
       
        return basicSetting;
    }
    
    /// <summary>
    /// Returns a task that has already completed, because nothing here needs a lookup. The caller
    /// awaits it in the same way as the other builders.
    /// </summary>
    private static Task<OccUiNavigationItem> GetOccOperationsOccUiNavigationItemAsync()
    {
        // Mixes node kinds: two leaf entries, followed by two "collapsable" groups that each carry
        // their own Children.
        return Task.FromResult(new OccUiNavigationItem()
        {
            Id = "occ"
          , Title = "Operations Centre"
          , Type = "aside"
          , Translate = "NAV.APPS.OCC.TITLE"
          , Icon = "heroicons_outline:chip"
          , Children = new()
          {
              new()
              {
                  Id = "occ-dashboard"
                , Title = "TorroZo Account"
                , Type = "basic"
                , Translate = "NAV.APPS.OCC.DASHBOARD"
                , Icon = "heroicons_outline:home"
              }
              , new()
              {
                  Id = "occ-accounts"
                  , Title = "Accounts"
                  , Type = "basic"
                  , Translate = "NAV.APPS.OCC.ACCOUNTS"
                  , Icon = "heroicons_outline:user-group"
                  , Link = "/occ/accounts"
              },
              new()
              {
                  Id = "occ-marketing"
                  , Title = "Marketing"
                  , Type = "collapsable"
                  , Translate = "NAV.APPS.OCC.MARKETING.TITLE"
                  , Icon = "heroicons_outline:presentation-chart-line"
                  , Children = new()
                  {
                      new()
                      {
                          // Links in this section use two different prefixes, /occ/... and
                          // /ucp/occ/..., so any route change has to be matched item by item.
                          Id = "occ-marketing-promoter"
                          , Title = "Sales Promoter"
                          , Type = "basic"
                          , Translate = "NAV.APPS.OCC.MARKETING.PROMOTER"
                          , Icon = "heroicons_outline:sparkles"
                          , Link = "/ucp/occ/marketing/promoter/channels"
                      }
                      
                  }
              },
              new()
              {
                  Id = "occ-essentials"
                  , Title = "Essentials"
                  , Type = "collapsable"
                  , Translate = "NAV.APPS.OCC.ESSENTIALS.TITLE"
                  , Icon = "heroicons_outline:puzzle"

                  , Children = new()
                  {
                      new()
                      {
                          Id = "occ-marketing-domains"
                          , Title = "Domains"
                          , Type = "basic"
                          , Translate = "NAV.APPS.OCC.ESSENTIALS.DOMAINS"
                          , Icon = "heroicons_outline:globe-alt"
                          , Link = "/ucp/occ/essentials/domain"
                      },
                      new()
                      {
                          Id = "occ-marketing-emails"
                          , Title = "Accounts"
                          , Type = "basic"
                        , Translate = "NAV.APPS.OCC.ESSENTIALS.EMAILS"
                        , Icon = "heroicons_outline:mail"
                        , Link = "/occ/emails"
                      },
                      
                  }
              }
          }
        });
    }

    /// <summary>
    /// Produces the Emails children: one leaf per mail account the user is authorized for, then a
    /// divider, then Settings. Example: accounts returned as A, B, C become C, B, A, divider,
    /// Settings. With no accounts, or a null result, only Settings is returned.
    /// </summary>
    private static async Task<List<OccUiNavigationItem>> GetEmailAccountOccUiNavigationItemsAsync(long userId, long accountId)
    {
        var emailNav = new List<OccUiNavigationItem>();
        
        // The manager takes accountId before userId, which is the reverse of this method's
        // parameter order.
        var emails = await MailAccountManager.GetAuthorizedMailAccountsAsync(accountId, userId);
        // With a null result, ?.Count yields null and null > 0 is false. That case skips both the
        // mailbox items and the divider.
        if(emails?.Count > 0)
        {
            foreach (var e in emails)
            {
                // Inserting at index 0 reverses the order the manager returned. For example, ids
                // 1, 2, 3 give emails-email3, emails-email2, emails-email1. A null EmailAddress
                // makes the title end in " ()".
                emailNav.Insert(0,new OccUiNavigationItem()
                {
                    Id = $"emails-email{e.Id}"
                    , Title = $"{e.Name} ({e.EmailAddress?.ToLower()})"
                    , Type = "basic"
                    , Icon = "heroicons_outline:at-symbol"
                    , Link = $"/ucp/web/emails/{e.Id}"
                });
            }

            // The divider is only added when at least one mailbox precedes it.
            emailNav.Add(new OccUiNavigationItem()
            {
                Id = "emails-divider"
                , Type = "divider"
            });
        }
        
        // Settings is appended in every case, so the Emails node never has empty Children.
        emailNav.Add(new OccUiNavigationItem()
        {
            Id = "emails-settings"
            , Title = "Settings"
            , Type = "basic"
            , Icon = "heroicons_outline:cog"
            , Link = "/ucp/web/emails/settings"
        });


        return emailNav;
        
        
    }
    
    /// <summary>
    /// Produces one "aside" node per site of the account, each with six leaf links built from the
    /// site Id, followed by a divider. Returns an empty list when there are no sites.
    /// </summary>
    private static async Task<List<OccUiNavigationItem>> GetSiteOccUiNavigationItemsAsync(long accountId)
    {
        var sites = await OSiteManager.GetSitesAsync(0, 0, accountId: accountId);
        var webNav = new List<OccUiNavigationItem>();
        // A null result and an empty one are treated alike: no site nodes and no divider are
        // added.
        if(sites?.Count > 0)
        {
            foreach (var site in sites)
            {
                // Inserting at index 0 reverses the manager's order, so sites returned as 4 then 9
                // appear as 9 then 4. The site node's own Link points to the same dashboard route
                // as its first child. Subtitle is null when the site has no default domain.
                webNav.Insert(0,new OccUiNavigationItem()
                {
                    Id = $"sites-{site.Id}"
                    , Title = site.Name
                    , Type = "aside"
                    , Subtitle = site.DefaultDomainName?.ToLower()
                    , Icon = "heroicons_outline:globe-alt"
                      , Link = $"/ucp/web/sites/{site.Id}/dashboard"
                    , Children = new List<OccUiNavigationItem>()
                    {
                        new()
                        {
                            // Child Ids extend the parent's Id. Site 12, for example, gives
                            // sites-12 plus sites-12-dash, -pages, -posts, -files, -media and
                            // -settings, so the Ids differ for sites with different Ids.
                            Id = $"sites-{site.Id}-dash"
                            , Title = "Dashboard"
                            , Type = "basic"
                            , Translate = "NAV.APPS.WEB.SITES.DASH"
                            , Icon = "heroicons_outline:home"
                            , Link = $"/ucp/web/sites/{site.Id}/dashboard"
                        }
                        ,
                        new()
                        {
                            Id = $"sites-{site.Id}-pages"
                            , Title = "Pages"
                            , Type = "basic"
                            , Translate = "NAV.APPS.WEB.SITES.PAGES.TITLE"
                            , Icon = "heroicons_outline:document"
                            , Link = $"/ucp/web/sites/{site.Id}/pages"
                        }
                        ,
                        new()
                        {
                            Id = $"sites-{site.Id}-posts"
                            , Title = "Posts"
                            , Type = "basic"
                            , Translate = "NAV.APPS.WEB.SITES.POSTS.TITLE"
                            , Icon = "heroicons_outline:document-text"
                            , Link = $"/ucp/web/sites/{site.Id}/posts"
                        }
                        ,
                        new()
                        {
                            Id = $"sites-{site.Id}-files"
                            , Title = "File Manager"
                            , Type = "basic"
                            , Translate = "NAV.APPS.WEB.SITES.FILES.TITLE"
                            , Icon = "heroicons_outline:folder-open"
                            , Link = $"/ucp/web/sites/{site.Id}/files"
                        }
                        ,
                        new()
                        {
                            Id = $"sites-{site.Id}-media"
                            , Title = "Media Gallery"
                            , Type = "basic"
                            , Translate = "NAV.APPS.WEB.SITES.MEDIA.TITLE"
                            , Icon = "heroicons_outline:photograph"
                            , Link = $"/ucp/web/sites/{site.Id}/media"
                        }
                        ,
                        
                        new()
                        {
                            Id = $"sites-{site.Id}-settings"
                            , Title = "Settings"
                            , Type = "basic"
                            , Translate = "NAV.APPS.WEB.SITES.SETTING"
                            , Icon = "heroicons_outline:cog"
                            , Link = $"/ucp/web/sites/{site.Id}/settings"
                        }
                    }
                });
            }
            
            // Unlike the mailbox list, nothing follows this divider, and when there are no sites
            // the method adds nothing at all.
            webNav.Add(new OccUiNavigationItem()
            {
                Id = "sites-divider"
                , Type = "divider"
            });
        }
        
        return webNav;
    }
}
