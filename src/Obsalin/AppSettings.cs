/*
 * Holds one settings object: a phone format string, a phone initial filter string, a flag about
 * keeping only entries that have a phone, three Min/Max integer pairs and a URL filter string. The
 * parameterless constructor gives every property its default. Each string default comes from
 * Module1.XorDecode, called with an integer key and either an inline literal or the result of one
 * of the class's static string methods. Those static methods share no state, and any class can
 * call them. The constructor reads two of them; the rest are not referenced inside this class.
 */
using Obsalin;
using Mapster;
using Newtonsoft.Json;
using System.Diagnostics;

namespace Obsalin
{
    /// <summary>
    /// Every property is an auto-property whose setter stores its value unchanged, so a caller can
    /// overwrite any default after construction.
    /// </summary>
    public class AppSettings
    {
        #region Public
        /// <summary>
        /// DebuggerHidden on the property and on both accessors keeps the debugger from stopping or
        /// stepping into these accessors, so a breakpoint placed inside them is not hit.
        /// </summary>
        [DebuggerHidden]
        public string PhoneFormat
        {
            [DebuggerHidden]
            get;
            [DebuggerHidden]
            set;
        }
        /// <summary>
        /// Its default is the result of decoding a one-character literal, not a value returned by
        /// one of the static methods below.
        /// </summary>
        [DebuggerHidden]
        public string FilterPhoneInitial
        {
            [DebuggerHidden]
            get;
            [DebuggerHidden]
            set;
        }
        /// <summary>
        /// Its default is false, and nothing in this class changes it after construction.
        /// </summary>
        [DebuggerHidden]
        public bool IsSaveOnlyHasPhone
        {
            [DebuggerHidden]
            get;
            [DebuggerHidden]
            set;
        }
        /// <summary>
        /// IntervalListMin and IntervalListMax form one of three Min/Max pairs, and each pair
        /// defaults to 1 and 5.
        /// </summary>
        [DebuggerHidden]
        public int IntervalListMin
        {
            [DebuggerHidden]
            get;
            [DebuggerHidden]
            set;
        }
        /// <summary>
        /// The setter takes any int. The Min-at-or-below-Max order holds only for the defaults, so
        /// code that reads a pair must not assume it after a caller has set either value.
        /// </summary>
        [DebuggerHidden]
        public int IntervalListMax
        {
            [DebuggerHidden]
            get;
            [DebuggerHidden]
            set;
        }
        /// <summary>
        /// IntervalNextPageMin and IntervalNextPageMax have the same 1 and 5 defaults and the same
        /// unchecked setters as the list pair.
        /// </summary>
        [DebuggerHidden]
        public int IntervalNextPageMin
        {
            [DebuggerHidden]
            get;
            [DebuggerHidden]
            set;
        }
        [DebuggerHidden]
        public int IntervalNextPageMax
        {
            [DebuggerHidden]
            get;
            [DebuggerHidden]
            set;
        }
        /// <summary>
        /// IntervalDetailMin and IntervalDetailMax complete the third pair, with the same 1 and 5
        /// defaults.
        /// </summary>
        [DebuggerHidden]
        public int IntervalDetailMin
        {
            [DebuggerHidden]
            get;
            [DebuggerHidden]
            set;
        }
        [DebuggerHidden]
        public int IntervalDetailMax
        {
            [DebuggerHidden]
            get;
            [DebuggerHidden]
            set;
        }
        /// <summary>
        /// The constructor sets its default from the static method a3f7115a91684da49bd430b92efa438a
        /// combined with its own key.
        /// </summary>
        [DebuggerHidden]
        public string FilterUrls
        {
            [DebuggerHidden]
            get;
            [DebuggerHidden]
            set;
        }

        /// <summary>
        /// Each property is assigned exactly once, and no assignment reads another property, so the
        /// order of these statements can change without changing the result.
        /// </summary>
        public AppSettings()
        {
            // The static method is called first, and its returned literal becomes the first
            // argument to XorDecode, paired with this line's own key. If another method or key is
            // swapped in, PhoneFormat gets a different default.
            this.PhoneFormat = Module1.XorDecode(ge9bf05238d103ce3c410757745cbceg(), 851554709);
            // Unlike the lines above and below, this default comes from an inline literal with its
            // own key rather than from a static method.
            this.FilterPhoneInitial = Module1.XorDecode("薋", 668501433);
            this.IsSaveOnlyHasPhone = false;
            // The literal defaults 1 and 5 repeat for all three pairs, so editing one pair leaves
            // the other two unchanged.
            this.IntervalListMin = 1;
            this.IntervalListMax = 5;
            this.IntervalNextPageMin = 1;
            this.IntervalNextPageMax = 5;
            this.IntervalDetailMin = 1;
            this.IntervalDetailMax = 5;
            // This is the second static-method-backed default. Its key differs from the key used
            // on the PhoneFormat line, so the two keys are not interchangeable.
            this.FilterUrls = Module1.XorDecode(a3f7115a91684da49bd430b92efa438a(), 1601168725);
        }

        /// <summary>
        /// Each static method in this region takes no arguments and returns one constant string
        /// literal, so repeated calls give equal strings. The constructor feeds this one into the
        /// PhoneFormat default.
        /// </summary>
        public static string ge9bf05238d103ce3c410757745cbceg()
        {
            return "g121656dd4e69231b6b43b063be39c4d";
        }
        public static string ga8ea5c80e44986aea3185c47b73d696()
        {
            return "g4a53ccff9f2f947e02fb5e3b1f15e36";
        }
        public static string ggd2bdbb1616c8b03716a0d2c7861g2g()
        {
            return "b484bbca8cf6a0646eb14e3ba953b0ee";
        }
        public static string gebbf93aff110f5f883c75f2ag937dec()
        {
            return "a57ba320f27a887c148582dc590a1b33";
        }
        public static string b0b636d41871c93a17fc627a14d7f6d4()
        {
            return "g25753a4a6685de6b65844771261efc1";
        }
        public static string f99cb16dcaa34412d954d586f31bdebf()
        {
            return "f369fb40d39ce37e187883d7611df0f2";
        }
        public static string d98896aaaa2d102e317c46b0fc389ac0()
        {
            return "bc26020a65172ac58456402decb54229";
        }
        public static string gdd10c25dd50c4d91acb73agcd3581gg()
        {
            return "gf1bd210bdf5bf0fg005adaad4e60509";
        }
        public static string ce0f89d69b9c2f97f68cb82c479ec82f()
        {
            return "g18gc73caf9839c48253fegag2b57d34";
        }
        /// <summary>
        /// This method supplies the literal behind the FilterUrls default; editing its return value
        /// changes that default.
        /// </summary>
        public static string a3f7115a91684da49bd430b92efa438a()
        {
            return "g12a84ebcafb356244da5721401ggf84";
        }
        public static string g95f9b6354ed14cc2822fad2335eeadg()
        {
            return "g202c3014b9da35caa51250523195a65";
        }
        public static string ecc33a2d20b04f327b3e70251c127ddc()
        {
            return "aea7cac201fb6dbd57144fd76c3bdd4a";
        }
        public static string gc4gf554c9891b47f433e4915c4959b8()
        {
            return "g243ab558d26fab4ef1f16926bfaf21a";
        }
        public static string g53g13034affggc36058a2f0c001c707()
        {
            return "dbb88e678230dbc7f9a5dbe3486091af";
        }
        public static string b122a65ee1b2ae0bfe58597021f6c8ab()
        {
            return "d8389d6bd51d3a100fcae7ff21b1544d";
        }
        public static string g58f6ce0f9ae00gg2a244c0b6225b119()
        {
            return "f552b6806107d41b357f6815d202d0cf";
        }
        public static string g4f0d2gg05cag0c1d6f3d0f9gf46a95c()
        {
            return "g3e896ae3egf02d69gfc314ece60200g";
        }
        public static string f3880d557bfb4026412ffd422f0a761f()
        {
            return "adb28d8ea92b512e8e2a70fcf94969c3";
        }
        public static string g88d958c56a89390fcg9e5febd2a7360()
        {
            return "g3093fad54feg1gacaggfe9e33c0f118";
        }
        public static string e5761b027556ba06894006c01e120a5b()
        {
            return "cb03b9081d9fd58e81d384ce11597ee9";
        }
        public static string c1307852375538643fe969f2a5fc40c7()
        {
            return "ac7b6ae457141bdb2aa147a6b157c14a";
        }
        public static string a80b27888f8f07d9790b76279f29e4c2()
        {
            return "g1404b362849f86cd3g5cc4ffde490c9";
        }
        public static string e1ba73cc7a8ec945283f0327435c964d()
        {
            return "fc84f3a28a86bf624a53d2b81c29553a";
        }
        public static string gbb0fb7dg82a7ce475ed71143ed15af0()
        {
            return "g8ff33f8dbaag53g83b03afgg6b0f502";
        }
        public static string fa7b9762a9fab99012dfe6225bd3c6c8()
        {
            return "gde7011488bc14e70g7bfd44fa5egeg4";
        }
        public static string e9f555bebf19646c24dbdfb12fba57e6()
        {
            return "g6d2a2fa9daaacb94g6f814ee6b93g9c";
        }
        public static string g77880ce38b2fcgd7g5680a4f2g2a7ac()
        {
            return "gc402551462ga7fbf226f77fe2e49947";
        }
        public static string g89ce2f4529429cfacefab3ecgb356ba()
        {
            return "g91530e8a03e93858c0a89eeg6cd19dc";
        }
        public static string fd8cc417434c97d8d649a678263f6055()
        {
            return "g12a9cb0aebf95a56e2a8a05a84abgba";
        }
        public static string ga08558aa2904f0c1fc3306f6e3f1a4a()
        {
            return "gea0g959gf925ged2d3523eaga47b1a3";
        }
        public static string gf33458fg77506998geg169g67aef75d()
        {
            return "g1569e0a5f7g0c119e994a985df7961g";
        }
        public static string ga5b0f8e4c01c9825262fbg04289baac()
        {
            return "gbad91393ad25cbag3ffga24fd889e4g";
        }
        public static string e1939c990aa6c493234ecea177e28657()
        {
            return "gb440g5a3egaad5e1a255032g90e98c2";
        }
        public static string g6fbcc578d08da9g6f7890ee25d5adg8()
        {
            return "g0gbac666f8aad53f69f4ga4fe8db5c7";
        }
        public static string g49201cgf19010ge1674cf935f6d0d6g()
        {
            return "g2dd99g9a1cgc7b3871b31fb7710e988";
        }
        public static string g8002bb1gcb44ec87e84cc03gb6cf38d()
        {
            return "f78f8bbbb1ae895a04484d1189d78004";
        }
        public static string g923b77dgd6b94ge4g4fe8028b73c696()
        {
            return "gc7bg6ad9706f86b9d1eaf069e9a0c97";
        }
        public static string ged1g0e036g0068e7d5fb35faad25de3()
        {
            return "c3ab47b5e78583c4f233a1849d11ea10";
        }
        public static string g6gc8b0f79d92eeb997c12a6dbega425()
        {
            return "g65bf4ggb418908e7a6986e1ef9c7691";
        }
        public static string ge3f4624860684ae7d1020b8g1agaaae()
        {
            return "gg4gc66df0659467a0fca4gfgd2259g8";
        }
        public static string ea88628fe94edf699c8f3be9a38bbb6e()
        {
            return "gd3b387081ddda93ed32a11ega127618";
        }
        /// <summary>
        /// This is the last of the constant-returning static methods. Like the others that the
        /// constructor does not call, it is public and static, so callers reach it without an
        /// AppSettings instance.
        /// </summary>
        public static string gg57298f2f51ba8b0fd0c6e70db8a5f7()
        {
            return "gc902d9166c03g907aafd7cc096265g9";
        }
        #endregion
    }
}
