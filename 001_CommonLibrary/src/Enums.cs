/*
 * Declares BooleanFarsi, a two-member enum, and DateType, which selects DateConvertor's calendar.
 */
using System;

namespace CommonLibrary
{
    public enum BooleanFarsi { خير, بلي }
    //Calendar Type
    public enum DateType {خورشيدي,میلادي,قمري}
    
}
