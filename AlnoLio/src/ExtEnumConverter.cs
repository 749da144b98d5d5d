/*
 * Provides an EnumConverter subclass whose ConvertFrom and ConvertTo overrides pass every call
 * straight to the base, so conversions behave exactly as EnumConverter's for the given enum type.
 */
using System;
using System.Windows.Forms;

namespace AlnoLio {
public class ExtEnumConverter: System.ComponentModel.EnumConverter {
  public ExtEnumConverter( Type t ): base(t) { }

  public override object ConvertFrom( System.ComponentModel.ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value ) {
    return base.ConvertFrom( context, culture, value );
  }
  public override object ConvertTo( System.ComponentModel.ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType ) {
    return base.ConvertTo( context, culture, value, destinationType );
  }
}


} // EOF
