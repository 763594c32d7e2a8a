/*
 * When the page is opened with a "groupid" query value, it looks up that group and collects the
 * mobile numbers of the group's members. It opens an SMS compose task addressed to all of them,
 * then refreshes the matching pinned tile with the group's name and member count. Any later
 * arrival on the same page instance goes to error.xaml instead. The database context opened here
 * is disposed when the page is left.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using System.Text.RegularExpressions;
using Coding4Fun.Phone.Controls;

namespace SmsAssistant
{
    public partial class ShellPage : PhoneApplicationPage
    {
        private ToDataContext toDoDB;
        /// <summary>
        /// Set on the first arrival so that any later call of OnNavigatedTo on this instance
        /// navigates to the error page instead of composing again.
        /// </summary>
        private bool isLoad;

        // Constructor
        public ShellPage()
        {
            InitializeComponent();
        }

        

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // 如果已加载过，则跳到错误页
            if (!isLoad)
            {
                isLoad = true;
                //  检查是否传送过来另一页面的参数
                if (NavigationContext.QueryString.ContainsKey("groupid"))
                {

                    // int.Parse throws if the value is not a whole number.
                    int groupid = int.Parse(NavigationContext.QueryString["groupid"]);
                    toDoDB = new ToDataContext(ToDataContext.DBConnectionString);

                    // A tile left pinned for a group that no longer exists opens nothing.
                    Group grp = toDoDB.Groups.Where(gp => gp.GroupID == groupid).FirstOrDefault();
                    if (grp == null)
                    {
                        base.OnNavigatedTo(e);
                        return;
                    }

                    var all =
                        from todo in toDoDB.Persons
                        where todo.Groupname == grp.GroupName
                        select todo;

                    StringBuilder sb = new StringBuilder();

                    foreach (var item in all)
                    {
                        // Every number gets a trailing ";", so two members give "123;456;".
                        sb.Append(item.MobileNumber+";");
                    }

                   
                    SmsComposeTask st = new SmsComposeTask()
                    {
                        To = sb.ToString()
                    };

                    st.Show();



                    // The tile is matched by its ending, "groupid=" and the group's id, as it was pinned.
                    var tileToFind = ShellTile.ActiveTiles.FirstOrDefault(x =>
                             x.NavigationUri.ToString().EndsWith("groupid=" + grp.GroupID));
                    if (tileToFind != null)
                    {

                        // Count runs the member query again against the database.
                        StandardTileData newTileData = new StandardTileData
                        {
                            Title = grp.GroupName,
                            Count = all != null ? all.Count() : 0
                        };

                        tileToFind.Update(newTileData);
                    }
                }    
            }
            else
            {
                //导到程养要的错误页面
                NavigationService.Navigate(new System.Uri("error.xaml", System.UriKind.Relative));
            }

            base.OnNavigatedTo(e);
        }

        protected override void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
            //关闭连接
            if (toDoDB != null)
            {
                toDoDB.Dispose();
            }
            base.OnNavigatingFrom(e);
        }
       
    }
}
