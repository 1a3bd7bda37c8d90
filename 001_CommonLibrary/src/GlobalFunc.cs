/*
 * Static helpers with no shared state. They swap neighbouring ArrayList items, convert between
 * millimetres and pixels at a fixed ratio, format numbers with comma thousands separators and
 * parse them back, and copy a Windows Forms control through its component properties. GetCurrency
 * and GetPrice share the comma separator and the trailing-minus convention, so GetPrice reverses
 * GetCurrency's output.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;
using System.Data;
 
namespace CommonLibrary
{
    public class GlobalFunc
    {
         public const string PriceSpliter = ",";
        /// <summary>
        /// Swaps the item at index with the one before it. At index 0, or past the end, a read
        /// fails before any write, the exception is swallowed, and the list is left unchanged.
        /// </summary>
        public static void ArrayListItemToUp(ArrayList al, int index)
        {
            try
            {
                object o = al[index - 1];
                al[index - 1] = al[index];
                al[index] = o;
            }
            catch
            {
                
            }
        }

        /// <summary>
        /// Works like ArrayListItemToUp in the other direction. Moving the last item down fails on
        /// al[index + 1] and leaves the list as it was.
        /// </summary>
        public static void ArrayListItemToDown(ArrayList al, int index)
        {
            try
            {
                object o = al[index + 1];
                al[index + 1] = al[index];
                al[index] = o;
            }
            catch
            {
                
            }
        }

        public static int MMToPixle(double MM)//MILIMETER TO PIXLE //1 MM=2.835 PIXLE
        {
            return (int)Math.Round(MM * 2.835);
        }
        /// <summary>
        /// For example, 28 pixels gives 9.87784, rounded to 9.9 mm, and MMToPixle(9.9) rounds
        /// 28.0665 back to 28.
        /// </summary>
        public static double PixleToMM(int Pixle)
        {
            return Math.Round(Pixle * 0.35278,1);
        }
        /// <summary>
        /// Peels off groups of three digits from the right and pads each group to three digits with
        /// leading zeros. For example, 1234567 yields the groups 567 and then 234, leaving 1, so
        /// the result is 1,234,567. 1005 gives 1,005, and -1500 gives 1,500- with the minus at the
        /// end.
        /// </summary>
        public static string GetCurrency(double Curr)
        {
            string minus = "";
            string price = "";
            double curr = Curr;
            if (curr < 0)
            {
                curr = -curr;
                minus = "-";
            }
            while (Math.Truncate(curr / 1000) > 0)
            {
                double x = curr - (Math.Truncate(curr / 1000)) * 1000;
                if ((x < 100) && (x >= 10))
                    price = PriceSpliter + "0" + x.ToString() + price;
                else
                    if (x < 10)
                        price = PriceSpliter + "00" + x.ToString() + price;
                    else
                        price = PriceSpliter + x.ToString() + price;
                curr = Math.Truncate(curr / 1000);
            }
            price = curr.ToString() + price + minus;
            return price;
        }
        public static double GetPrice(string PriceText)
        {
            int fac = 1;
            if (PriceText.Trim() == string.Empty)
                return 0;
            if (PriceText[PriceText.Length - 1] == '-')
            {
                fac = -1;
                PriceText = PriceText.Substring(0, PriceText.Length - 1);
            }
            return fac * Convert.ToDouble(PriceText.Replace(PriceSpliter, ""));
        }
       
        /// <summary>
        /// Makes a new instance of the same type through its parameterless constructor, then copies
        /// the properties. Content-serialized properties that are lists, such as child control
        /// collections, have each element cloned recursively and added. Other content properties
        /// are skipped, and all remaining properties are set by name. A CheckBox comes back with
        /// none of its properties copied. Any exception, including one from a type without a public
        /// parameterless constructor, returns null.
        /// </summary>
        public static Control clone_control(Control src_ctl)
        {
            try
            {
                // get the type of control.
                Type type = src_ctl.GetType();

                // create a new instance of the control.
                Control ctl = (Control)Activator.CreateInstance(type);

                if (ctl is CheckBox == false)
                {
                    // get the properties of the control.
                    PropertyDescriptorCollection srcProps =
                        TypeDescriptor.GetProperties(src_ctl);
                    PropertyDescriptorCollection destProps =
                        TypeDescriptor.GetProperties(ctl);

                    // copy all the properties. for Control objects, recursive copying
                    // is performed.
                    for (int i = 0; i < srcProps.Count; i++)
                    {
                        if (srcProps[i].Attributes.Contains(
                            DesignerSerializationVisibilityAttribute.Content))
                        {
                            object oSrc = srcProps[i].GetValue(src_ctl);

                            if (oSrc is System.Collections.IList)
                            {
                                foreach (Object oChild in (System.Collections.IList)oSrc)
                                {
                                    Control cChild = clone_control(oChild as Control);

                                    // Source and copy share one type, so index i in destProps
                                    // refers to the same property as in srcProps.
                                    object oDst = destProps[i].GetValue(ctl);
                                    ((System.Collections.IList)oDst).Add(cChild);
                                }
                            }
                        }
                        else
                        {
                            destProps[srcProps[i].Name].SetValue(
                                ctl, srcProps[i].GetValue(src_ctl));
                        }
                    }
                }
                // return the new control.
                return ctl;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
