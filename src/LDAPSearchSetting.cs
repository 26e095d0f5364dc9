namespace Com.Apple.DTConfigKit
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// A container object.
    /// </summary>
    public class LDAPSearchSetting : PropertyNotificationBase
    {
        #region Constructors

        /// <summary>
        /// Initializes a new LDAPSearchSetting object with default values instead of nulls.
        /// </summary>
        public LDAPSearchSetting()
        {
            this.Description = StringResources.LDAPUntitledDescription;
            this.SearchBase = StringResources.LDAPUntitledSearchBase;
            // New settings search the whole subtree by default, whereas a loaded dictionary
            // without a scope key defaults to Base.
            this.Scope = LDAPSearchSettingScopeType.SubTree;
        }

        /// <summary>
        /// Initializes a new LDAPSearchSetting instance with a provided 
        /// NSDictionary object.
        /// </summary>
        /// <param name="aDictionary">
        /// The dictionary to use to initialize the search setting object.
        /// </param>
        public LDAPSearchSetting(IDictionary<object, object> aDictionary)
        {
            this.InitializeWithDictionary(aDictionary);
        }

        /// <summary>
        /// Initializes a new LDAPSearchSetting instance with a provided 
        /// NSDictionary object.
        /// </summary>
        /// <param name="aDictionary">
        /// The dictionary to use to initialize the search setting object.
        /// </param>
        protected void InitializeWithDictionary(IDictionary<object,object> aDictionary)
        {
            this.Description = LDAPSearchSetting.StringForKey(aDictionary, kMCLDAPSearchSettingDescription, "");
            this.SearchBase = LDAPSearchSetting.StringForKey(aDictionary, kMCLDAPSearchSettingSearchBase, "");

            // An unrecognized scope string matches none of the checks below, leaving Scope at the
            // enum's default value rather than failing.
            string searchScope = LDAPSearchSetting.StringForKey(aDictionary, kMCLDAPSearchSettingScope, kMCLDAPSearchSettingScopeBase);
            if (searchScope == kMCLDAPSearchSettingScopeBase)
            {
                this.Scope = LDAPSearchSettingScopeType.Base;
            }
            if (searchScope == kMCLDAPSearchSettingScopeOneLevel)
            {
                this.Scope = LDAPSearchSettingScopeType.OneLevel;
            }
            if (searchScope == kMCLDAPSearchSettingScopeSubtree)
            {
                this.Scope = LDAPSearchSettingScopeType.SubTree;
            }
        }

        #endregion
        #region Public Vars

        public static string kMCLDAPSearchSettingDescription = "LDAPSearchSettingDescription";
        public static string kMCLDAPSearchSettingSearchBase = "LDAPSearchSettingSearchBase";
        public static string kMCLDAPSearchSettingScope = "LDAPSearchSettingScope";
        public static string kMCLDAPSearchSettingScopeBase = "LDAPSearchSettingScopeBase";
        public static string kMCLDAPSearchSettingScopeOneLevel = "LDAPSearchSettingScopeOneLevel";
        public static string kMCLDAPSearchSettingScopeSubtree = "LDAPSearchSettingScopeSubtree";
  
		private string _description;
        /// <summary>
        /// Visible description of this search setting.
        /// </summary>
        public string Description
        {
			get { return this._description; }
            set { this.CheckPropertyChanged<String>("Description", ref this._description, ref value); }
        }

		private string _searchBase;
        /// <summary>
        /// Search path to use for this search setting.
        /// </summary>
        public string SearchBase
        {
			get { return this._searchBase; }
            set { this.CheckPropertyChanged<String>("SearchBase", ref this._searchBase, ref value); }
        }

		private LDAPSearchSettingScopeType _scope;
        /// <summary>
        /// Scope for this search setting. Controls levels of search.
        /// </summary>
        public LDAPSearchSettingScopeType Scope
        {
			get { return this._scope; }
            set { CheckPropertyChanged<LDAPSearchSettingScopeType>("Scope", ref this._scope, ref value); }
        }

        #endregion
        #region Public Methods

        /// <summary>
        /// Convenience method to return a dictionary equivilent of this setting.
        /// </summary>
        /// <returns>
        /// An equivilent version of this instance of LDAPSearchSetting as
        /// an NSDictionary.
        /// </returns>
        public IDictionary<object,object> ToDictionary()
        {
            IDictionary<object,object> returnDictionary = new Dictionary<object,object>();
            returnDictionary.Add(kMCLDAPSearchSettingDescription, this.Description);
            returnDictionary.Add(kMCLDAPSearchSettingSearchBase, this.SearchBase);
            // A Scope outside the three known values writes no scope key at all.
            if (this.Scope == LDAPSearchSettingScopeType.Base)
            {
                returnDictionary.Add(kMCLDAPSearchSettingScope, kMCLDAPSearchSettingScopeBase);
            }
            else if (this.Scope == LDAPSearchSettingScopeType.OneLevel)
            {
                returnDictionary.Add(kMCLDAPSearchSettingScope, kMCLDAPSearchSettingScopeOneLevel);
            }
            else if (this.Scope == LDAPSearchSettingScopeType.SubTree)
            {
                returnDictionary.Add(kMCLDAPSearchSettingScope, kMCLDAPSearchSettingScopeSubtree);
            }
            return (returnDictionary);
        }

        #endregion
    }
}
