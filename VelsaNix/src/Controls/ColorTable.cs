/*
 * Holds the UI palette as parallel four-slot arrays of integer color values, one slot per color
 * scheme, and picks a scheme through the shared colorIndex. Each _method getter returns its
 * array's entry at colorIndex, so changing colorIndex once switches every color the getters hand
 * out. The arrays are public and mutable, so writing into an entry changes what its getter returns
 * from then on.
 */
namespace VelsaNix.Controls
{
    /// <summary>
    /// All members are static, so the whole program shares one palette and one scheme choice.
    /// </summary>
    internal class ColorTable
    {
        /// <summary>
        /// Every getter uses this as its scheme selector. Valid values are 0 to 3 because each
        /// array has exactly four entries, and any other value makes a getter throw
        /// IndexOutOfRangeException. Example: with colorIndex 2, buttonFace_method returns
        /// 0xEFA9DF.
        /// </summary>
        public static int colorIndex = 0;
        
        /// <summary>
        /// Slots 1 to 3 hold the same value, so only scheme 0 differs here.
        /// </summary>
        public static int[] componentFocusLightBar =
        {
	        0xFFFFDF,
	        0xFFFDDC,
	        0xFFFDDC,
	        0xFFFDDC
        };
        /// <summary>
        /// Identical entry for entry to buttonFace, so dialogs and buttons share a face color in
        /// every scheme. The two arrays are separate, though, and can be edited independently.
        /// </summary>
        public static int[] dlgFocusFace =
        {
	        0xA4D1E3,
	        0xAAEEB9,
	        0xEFA9DF,
	        0xC4CAD3,
        };
        /// <summary>
        /// Matches buttonFaceLight in every slot, but it is kept as its own array.
        /// </summary>
        public static int[] dlgFocusFaceLight =
        {
	        0xD7EAF1,
	        0xDDFFED,
	        0xFFDDEF,
	        0xEAEBF1,
        };
        /// <summary>
        /// Schemes 1 to 3 share one title bar value, and only scheme 0 has its own.
        /// </summary>
        public static int[] titleBar =
        {
	        0xD5D5FF,
	        0x006633,
	        0x006633,
	        0x006633
        };
        public static int[] groupFontColor =
        {
	        0x5555DD,
	        0x006633,
	        0x830038,
	        0x2C2F4F
        };
        public static int[] desktop =
        {
	        0xEEEEFF,
	        0xEEFFFF,
	        0xFFE8F4,
	        0xEAEBF1,
        };
        public static int[] pageBorder =
        {
	        0x7197EE,
	        0x95D5A3,
	        0xD068A5,
	        0xC4CAD3
        };
        public static int[] buttonFace =
        {
	        0xA4D1E3,
	        0xAAEEB9,
	        0xEFA9DF,
	        0xC4CAD3,
        };
        public static int[] buttonFaceLight =
        {
	        0xD7EAF1,
	        0xDDFFED,
	        0xFFDDEF,
	        0xEAEBF1,
        };
        public static int[] buttonBorder =
        {
	        0x8297FF,
	        0x6ACF94,
	        0xD068A5,
	        0x9196A7
        };
        /// <summary>
        /// This array and the three focus arrays after it repeat one value in every slot, so the
        /// focused-button look does not change with colorIndex.
        /// </summary>
        public static int[] buttonFaceFocus =
        {
	        0xFDF3B1,
	        0xFDF3B1,
	        0xFDF3B1,
	        0xFDF3B1
        };
        public static int[] buttonFaceFocusLight =
        {
	        0xFCFFEC,
	        0xFCFFEC,
	        0xFCFFEC,
	        0xFCFFEC
        };
        public static int[] buttonFocusBorder =
        {
	        0xE9BD00,
	        0xE9BD00,
	        0xE9BD00,
	        0xE9BD00
        };
        public static int[] buttonFocusBorderLight =
        {
	        0xFFFFA2,
	        0xFFFFA2,
	        0xFFFFA2,
	        0xFFFFA2
        };
        /// <summary>
        /// Like highlight below, this holds the same value in all four slots, so text field faces
        /// do not depend on the scheme.
        /// </summary>
        public static int[] textFieldFace =
        {
	        0xFFFFFF,
	        0xFFFFFF,
	        0xFFFFFF,
	        0xFFFFFF
        };
        public static int[] textFieldBorder =
        {
	        0x8297FF,
	        0x006633,
	        0xD068A5,
	        0x7D8399
        };
        public static int[] tabFocusFace =
        {
	        0xABDDF8,
	        0xAAEEB9,
	        0xEFA9DD,
	        0xC4CAD3
        };
        public static int[] tabFocusFaceLight =
        {
	        0xDDF1FC,
	        0xDDFFED,
	        0xFFDDEE,
	        0xEAEBF1
        };
        public static int[] tabInFocusFace =
        {
	        0xB7D8E3,
	        0xD0EDDC,
	        0xEDCFE0,
	        0xDBDCE1
        };
        /// <summary>
        /// Allocated with four slots to match the other arrays, but it has no initializer here.
        /// </summary>
        public static int[] tabFocusFontColor =new int[4];
        public static int[] menuSelected =
        {
	        0x5383B9,
	        0x51986F,
	        0xB0396C,
	        0x686A81
        };
        public static int[] highlight =
        {
	        0xFFFFFF,
	        0xFFFFFF,
	        0xFFFFFF,
	        0xFFFFFF
        };
        public static int[] tabSplash =
        {
	        0x38C4FF,
	        0x00FF40,
	        0xFF579F,
	        0xDDE0FF
        };

        /// <summary>
        /// Each getter below is a plain lookup at colorIndex. None of them checks the range, so
        /// they all share the 0 to 3 rule.
        /// </summary>
        public static int groupFontColor_method()
        {
            return groupFontColor[colorIndex];
        }
        public static int titleBar_method()
        {
            return titleBar[colorIndex];
        }
        public static int menuSelected_method()
        {
            return menuSelected[colorIndex];
        }
        public static int desktop_method()
        {
            return desktop[colorIndex];
        }
        public static int pageBorder_method()
        {
            return pageBorder[colorIndex];
        }
        public static int buttonFace_method()
        {
            return buttonFace[colorIndex];
        }
        public static int buttonFaceFocus_method()
        {
            return buttonFaceFocus[colorIndex];
        }

        public static int buttonFaceFocusLight_method()
        {
            return buttonFaceFocusLight[colorIndex];
        }
        public static int buttonBorder_method()
        {
            return buttonBorder[colorIndex];
        }
        public static int buttonFocusBorder_method()
        {
            return buttonFocusBorder[colorIndex];
        }
        public static int textFieldFace_method()
        {
            return textFieldFace[colorIndex];
        }
        public static int textFieldBorder_method()
        {
            return textFieldBorder[colorIndex];
        }
        public static int tabFocusFace_method()
        {
            return tabFocusFace[colorIndex];
        }
        public static int tabFocusFaceLight_method()
        {
            return tabFocusFaceLight[colorIndex];
        }
        public static int tabInFocusFace_method()
        {
            return tabInFocusFace[colorIndex];
        }
        public static int tabFocusFontColor_method()
        {
            return tabFocusFontColor[colorIndex];
        }
        public static int highlight_method()
        {
            return highlight[colorIndex];
        }
        public static int tabSplash_method()
        {
            return tabSplash[colorIndex];
        }

        public static int dlgFocusFaceLight_method()
        {
            return dlgFocusFaceLight[colorIndex];
        }
        public static int dlgFocusFace_method()
        {
            return dlgFocusFace[colorIndex];
        }
        public static int buttonFaceLight_method()
        {
            return buttonFaceLight[colorIndex];
        }
        public static int buttonFocusBorderLight_method()
        {
            return buttonFocusBorderLight[colorIndex];
        }
        public static int componentFocusLightBar_method()
        {
            return componentFocusLightBar[colorIndex];
        }
    }
}
