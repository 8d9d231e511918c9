/*
 * Edits one user on a Blazor detail page: a Telerik form bound to a CustomUser copy of the loaded
 * user, and a multi-select grid of roles whose checked rows become the user's role ids. GetData
 * loads the user named by the first passed row, copies it into CustomUserDTO, masks the password
 * and records the user's role ids in SelectedItems. It then rebinds the grid, whose OnRead handler
 * ReadItems fetches all roles and selects the recorded ones. SaveData turns the live grid
 * selection back into role ids and sends the copy to UserManager.CreateOrUpdateUser with the
 * page's FormState.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components;
using Telerik.Blazor;
using Telerik.Blazor.Components;
using LormeTix.Modules.Identity.Application.DTO.Edit;
using LormeTix.Modules.Identity.Application.DTO.View;
using LormeTix.Modules.Identity.Presentation.Data;
using Framework.Presentation.PWAComponents.Components.Detail;
using Framework.Presentation.PWAComponents.Controls;
using Newtonsoft.Json;
using System.Text.Json;

namespace Identity.PWA.Pages.Users
{
    public class UserDetailPage : BaseEditableDetailComponent<GetUserDto, UserDto>
    {
        private SemaphoreSlim semaphore = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Passed to the grid's checkbox column, so a row is selected through its checkbox rather
        /// than by a click on the row.
        /// </summary>
        public bool CheckBoxOnlySelection { get; set; } = true;
        public string CheckboxId { get; set; } = "checkboxOnlySelection";
        /// <summary>
        /// Set only at the end of a successful GetData. Until then, ReadItems loads nothing while
        /// the form is in Add mode.
        /// </summary>
        private bool dataLoaded = false;
        /// <summary>
        /// Backing field of GridSelectedItems, which starts as an empty list so the grid never
        /// receives a null selection.
        /// </summary>
        private IEnumerable<GetRolesDto> gridSelectedItems = new List<GetRolesDto>();

        public bool ShouldSelectAll { get; set; } = false;

        /// <summary>
        /// Role ids of the loaded user, kept apart from GridSelectedItems, which follows the live
        /// checkbox state. ReadItems maps these ids onto the fetched role rows.
        /// </summary>
        List<long> SelectedItems = new List<long>();
        /// <summary>
        /// The form's model: GetData replaces it with a copy of the loaded user, and
        /// CreateEmptyNewEntity replaces it with a fresh object.
        /// </summary>
        public CustomUser CustomUserDTO { get; set; } = new CustomUser();

        public override string GetPageTitle() => "کاربر";

   
        public override async Task GetData(List<object> rows, CancellationToken cancellationToken)
        {
            try
            {
                var userManager = new UserManager();
                CustomUserDTO.UserRoleIds = new List<long>();
                // Only the first row is used; an empty list throws here, and the catch below
                // reports it and closes the form.
                var args = rows[0] as GetUserDto;
                var user = await userManager.GetUser(args.Id);
                CurrentEntity = user;


                CustomUserDTO = CurrentEntity as CustomUser;
      
       

                // The JSON round trip builds a separate CustomUser carrying the loaded entity's
                // public properties, so edits in the form do not touch CurrentEntity.
                var json = JsonConvert.SerializeObject(CurrentEntity);

                CustomUserDTO = JsonConvert.DeserializeObject<CustomUser>(json); 
              
             
                // Taken straight from the loaded entity; DeleteData later deletes by this value.
                CustomUserDTO.Id = CurrentEntity.Id;
                // Placeholder shown in the password box. SaveData compares against this exact
                // string to tell that the user left the password untouched.
                CustomUserDTO.Password = "******";
                // Refilled on each load, so a second load on one page instance keeps no earlier roles.
                SelectedItems.Clear();
                // A null UserRoleIds list throws here and lands in the catch below.
                CurrentEntity.UserRoleIds.ForEach(c =>
                {
                    SelectedItems.Add(c);
                });

                // dataLoaded is set before Rebind because Rebind makes the grid call ReadItems,
                // which would otherwise skip loading in Add mode.
                MainTelerikForm.Refresh();
                dataLoaded = true;
                RolesGridRef.Rebind();
            }
            catch (Exception ex)
            {
                // Any failure during the load shows an alert and closes the detail view with
                // false.
                await Dialogs.AlertAsync("خطایی رخ داده است، لطفا مجددا تلاش کنید", "خطا");
                await ListComponent!.CloseDetail(false);
            }
        }

        public override Task DataBound()
        {
            return base.DataBound();
        }

        public override async Task<object> SaveData(CancellationToken cancellationToken)
        {
            var manager = new UserManager();
            CustomUserDTO.UserRoleIds = new List<long>();
            // Only the untouched placeholder is swapped for another fixed string. A typed value,
            // including a new user's, is sent as entered.
            if (CustomUserDTO.Password == "******")
            {
                CustomUserDTO.Password = "``````";
            }


            // Each selected role's string Id is parsed; for example, selected roles "3" and "7"
            // give [3, 7]. A non-numeric Id throws FormatException.
            CustomUserDTO.UserRoleIds = GridSelectedItems.Select(c => long.Parse(c.Id)).ToList();

            // The service result is returned as the save result for the base class.
            var result = await manager.CreateOrUpdateUser(CustomUserDTO, CustomUserDTO.Password, FormState);
            return result;
        }

        /// <summary>
        /// Deletes by the Id copied in GetData, then lets the base class finish its own delete
        /// handling.
        /// </summary>
        public override async Task<object> DeleteData(CancellationToken cancellationToken)
        {

            var manager = new UserManager();

            await manager.DeleteUser(CustomUserDTO.Id, cancellationToken);
            return await base.DeleteData(cancellationToken);
        }

        public override void CreateEmptyNewEntity(bool setDefaultData = true)
        {
            // One new object serves as both form model and CurrentEntity. Its Password starts as a
            // single space, which Required rejects, so a new user must type a password.
            CustomUserDTO = new CustomUser();
            CurrentEntity = CustomUserDTO;
            StateHasChanged();
            base.CreateEmptyNewEntity(setDefaultData);
        }
        /// <summary>
        /// Role rows from the most recent fetch; ReadItems filters them against SelectedItems.
        /// </summary>
        List<GetRolesDto> allData = new List<GetRolesDto>();
        /// <summary>
        /// In Add mode before any load, this returns with args.Data unset, so the grid stays empty.
        /// Otherwise it shows every fetched role.
        /// </summary>
        public async Task ReadItems(GridReadEventArgs args)
        {
            if (FormState == FrameworkPresentation.Shared.FormState.Add && !dataLoaded)
                return;
            var rolesResult = await GetRolesData(default);
            args.Data = rolesResult.Result;
            allData = rolesResult.Result.ToList();
            args.Total = rolesResult.Result.Count;    
            // The Where is deferred, so it is evaluated whenever the selection is enumerated. For
            // example, SelectedItems {2, 5} over roles "1", "2", "5" selects roles 2 and 5.
            this.GridSelectedItems = allData.Where(c => SelectedItems.Contains(long.Parse( c.Id)));
        }
        /// <summary>
        /// A single request for page 1 of up to 5000 roles, passing "Name", true and an id of 0 as
        /// they stand. The token parameter is not forwarded.
        /// </summary>
        public async Task<Framework.Common.ServiceResult<List<GetRolesDto>>> GetRolesData(CancellationToken cancellationToken)
        {
            var manager = new RoleManager();
            long id = 0;
            return await manager.GetAllRoles(1, 5000, "Name", true, id);

        }
        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
        }

        protected override void OnAfterRender(bool firstRender)
        {
            base.OnAfterRender(firstRender);
        }

        /// <summary>
        /// Adds a bindable, validated Password to UserDto. The form and the save call both read it
        /// from here.
        /// </summary>
        public class CustomUser : UserDto
        {
            [Display(Name = "رمز عبور*:")]
            [Required(ErrorMessage = "رمز عبور الزامی است")]
            public string Password { get; set; } = " ";
        }

        /// <summary>
        /// Assigned by the reference capture during rendering; GetData uses it to rebind the grid.
        /// </summary>
        public TelerikGrid<GetRolesDto> RolesGridRef { get; set; }
        /// <summary>
        /// Bound two-way with the grid through SelectedItems and SelectedItemsChanged, so it holds
        /// what SaveData turns into role ids.
        /// </summary>
        [Parameter]
        public IEnumerable<GetRolesDto> GridSelectedItems
        {
            get { return gridSelectedItems; }
            set { gridSelectedItems = value; }
        }
        public override void RegisterCommands()
        {


            // Registers the delete command under a fixed key before the base class registers its
            // own commands.
            RegisterCommand(DeleteCommand, "{7BAFD466-E5EA-4F87-9526-5F2377B46DD6}");

            base.RegisterCommands();
        }

        /// <summary>
        /// Builds the markup by hand: a media-query component that reports size changes, the user
        /// form, the roles grid and a style block. The numbers 15 to 44 used by BuildFormItems fill
        /// the gap between 14 and 45 here.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MediaQueryComponent>(0);
            builder.AddComponentParameter(1, "OnVeryLargeMediaQueryChange", EventCallback.Factory.Create<bool>(this, VeryLargeMediaQueryChange));
            builder.AddComponentParameter(2, "OnLargeMediaQueryChange", EventCallback.Factory.Create<bool>(this, LargeMediaQueryChange));
            builder.AddComponentParameter(3, "OnMediumMediaQueryChange", EventCallback.Factory.Create<bool>(this, MediumMediaQueryChange));
            builder.AddComponentParameter(4, "OnSmallMediaQueryChange", EventCallback.Factory.Create<bool>(this, SmallMediaQueryChange));
            builder.CloseComponent();
            builder.AddMarkupContent(5, "\r\n\r\n");

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "MainContainer auto");

            builder.OpenComponent<TelerikForm>(8);
            builder.AddComponentParameter(9, "Model", CustomUserDTO);
            builder.AddComponentParameter(10, "Columns", FormLayoutColumnsCount);
            builder.AddComponentParameter(11, "ColumnSpacing", "40px");
            builder.AddAttribute(12, "FormValidation", (RenderFragment)(validation =>
            {
                // Validates CustomUserDTO against its data-annotation attributes, including the
                // Required on CustomUser.Password.
                validation.OpenComponent<DataAnnotationsValidator>(13);
                validation.CloseComponent();
            }));
            builder.AddAttribute(14, "FormItems", (RenderFragment)BuildFormItems);
            // An empty fragment, so the form renders no buttons of its own.
            builder.AddAttribute(45, "FormButtons", (RenderFragment)(buttons => { }));
            // Captures the form instance that GetData refreshes after a load.
            builder.AddComponentReferenceCapture(46, form => MainTelerikForm = (TelerikForm)form);
            builder.CloseComponent();
            builder.AddMarkupContent(47, "\r\n    ");

            builder.OpenComponent<FenvitorGrid<GetRolesDto>>(48);
            builder.AddComponentParameter(49, "SelectionMode", GridSelectionMode.Multiple);
            builder.AddComponentParameter(50, "OnRead", EventCallback.Factory.Create<GridReadEventArgs>(this, ReadItems));
            builder.AddComponentParameter(51, "Pageable", true);
            // The grid pages at 2000 rows, while GetRolesData asks for up to 5000.
            builder.AddComponentParameter(52, "PageSize", 2000);
            builder.AddComponentParameter(53, "Page", 1);
            builder.AddComponentParameter(54, "Sortable", true);
            builder.AddComponentParameter(55, "SelectedItems", GridSelectedItems);
            builder.AddComponentParameter(56, "SelectedItemsChanged", EventCallback.Factory.Create<IEnumerable<GetRolesDto>>(this, value =>
            {
                // Stores the grid's new selection, which SaveData reads later.
                GridSelectedItems = value;
            }));
            builder.AddAttribute(57, "GridColumns", (RenderFragment)(columns =>
            {
                columns.OpenComponent<GridCheckboxColumn>(58);
                columns.AddComponentParameter(59, "SelectAll", ShouldSelectAll);
                columns.AddComponentParameter(60, "CheckBoxOnlySelection", CheckBoxOnlySelection);
                columns.CloseComponent();
                columns.AddMarkupContent(61, "\r\n            ");
                columns.OpenComponent<GridColumn>(62);
                columns.AddComponentParameter(63, "Field", "Name");
                columns.AddComponentParameter(64, "Title", "عنوان");
                columns.CloseComponent();
            }));
            builder.AddComponentReferenceCapture(65, grid => RolesGridRef = (FenvitorGrid<GetRolesDto>)grid);
            builder.CloseComponent();

            builder.CloseElement();
            builder.AddMarkupContent(66, "\r\n\r\n \r\n\r\n");
            builder.AddMarkupContent(67, "<style>\r\n    .k-actions-start.k-form-buttons {\r\n        justify-content: flex-end;\r\n    }\r\n\r\n    .no-headers-form .k-form-legend {\r\n        display: none;\r\n    }\r\n\r\n    .MainContainer {\r\n        padding-left: 10px;\r\n        padding-right: 10px;\r\n    }\r\n</style>");
        }

        /// <summary>
        /// Builds one group of four items. The first three bind by field name; Password uses a
        /// template so it can render as a masked text box.
        /// </summary>
        private void BuildFormItems(RenderTreeBuilder items)
        {
            items.OpenComponent<FormGroup>(15);
            items.AddComponentParameter(16, "Columns", SubGroupLayoutColumnsCount);
            items.AddComponentParameter(17, "ColumnSpacing", "40px");
            items.AddComponentParameter(18, "Class", "no-headers-form");
            items.AddAttribute(19, "ChildContent", (RenderFragment)(group =>
            {
                group.OpenComponent<FormItem>(20);
                group.AddComponentParameter(21, "Field", "FirstName");
                group.AddComponentParameter(22, "LabelText", "نام:");
                group.CloseComponent();
                group.AddMarkupContent(23, "\r\n                ");

                group.OpenComponent<FormItem>(24);
                group.AddComponentParameter(25, "Field", "LastName");
                group.AddComponentParameter(26, "LabelText", "نام خانوادگی:");
                group.CloseComponent();
                group.AddMarkupContent(27, "\r\n                ");

                group.OpenComponent<FormItem>(28);
                group.AddComponentParameter(29, "Field", "UserName");
                group.AddComponentParameter(30, "LabelText", "نام کاربری:");
                group.CloseComponent();
                group.AddMarkupContent(31, "\r\n                ");

                group.OpenComponent<FormItem>(32);
                group.AddComponentParameter(33, "Field", "Password");
                group.AddAttribute(34, "Template", (RenderFragment)(template =>
                {
                    template.AddMarkupContent(35, "<label for=\"pass\" class=\"k-label k-form-label\">رمز عبور:*:</label>\r\n                        ");
                    template.OpenComponent<TelerikTextBox>(36);
                    template.AddComponentParameter(37, "Id", "pass");
                    template.AddComponentParameter(38, "Password", true);
                    // Value and ValueChanged bind the box to CustomUserDTO.Password by hand, since
                    // the template replaces the item's default editor.
                    template.AddComponentParameter(39, "Value", CustomUserDTO.Password);
                    template.AddComponentParameter(40, "ValueChanged", EventCallback.Factory.Create<string>(this, value =>
                    {
                        CustomUserDTO.Password = value;
                    }));
                    // The expression names the bound property so form validation can tie this
                    // editor to CustomUserDTO.Password.
                    template.AddComponentParameter(41, "ValueExpression", (Expression<Func<string>>)(() => CustomUserDTO.Password));
                    template.CloseComponent();
                    template.AddMarkupContent(42, "\r\n                        ");
                    template.OpenComponent<TelerikValidationMessage<string>>(43);
                    // Points at the same property as the text box, so its Required error shows
                    // under the box.
                    template.AddComponentParameter(44, "For", (Expression<Func<string>>)(() => CustomUserDTO.Password));
                    template.CloseComponent();
                }));
                group.CloseComponent();
            }));
            items.CloseComponent();
        }
    }
}
