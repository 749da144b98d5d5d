/*
 * Type converter that lists an object's properties in the order given by PropertyOrderAttribute.
 * GetProperties pairs each property name with its order, using 0 when a property is unmarked. It
 * sorts the pairs through PropertyOrderPair.CompareTo and hands the resulting names to
 * PropertyDescriptorCollection.Sort.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Reflection;

namespace AlnoLio {
	public class PropertySorter : ExpandableObjectConverter {
		public override bool GetPropertiesSupported(ITypeDescriptorContext context) {
			return true;
		}

		// Order Properties before Sorting
		public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context,
			object value, Attribute[] attributes) {

			PropertyDescriptorCollection pdc = TypeDescriptor.GetProperties(value, attributes);

			ArrayList orderedProperties = new ArrayList();
			foreach (PropertyDescriptor pd in pdc) {
				Attribute attribute = pd.Attributes[typeof(PropertyOrderAttribute)];

				if (attribute != null) {
					PropertyOrderAttribute poa = (PropertyOrderAttribute)attribute;
					orderedProperties.Add(new PropertyOrderPair(pd.Name, poa.Order));
				}
				else {
					orderedProperties.Add(new PropertyOrderPair(pd.Name, 0));
				}
			}
			// For example, A marked 2, B unmarked and C marked 1 sort to B, C, A. Equal orders
			// fall back to name order, and negative orders come before unmarked properties.
			orderedProperties.Sort();

			ArrayList propertyNames = new ArrayList();
			foreach (PropertyOrderPair pop in orderedProperties) {
				propertyNames.Add(pop.Name);
			}

			return pdc.Sort((string[])propertyNames.ToArray(typeof(string)));
		}
	}

	// Custom PropertyOrderAttribute
	[AttributeUsage(AttributeTargets.Property)]
	public class PropertyOrderAttribute : Attribute {
		private int _order;

		public PropertyOrderAttribute(int order) {
			_order = order;
		}

		public int Order {
			get { return _order; }
		}
	}

	public class PropertyOrderPair : IComparable {
		private int _order;
		private string _name;

		public string Name {
			get { return _name; }
		}

		public PropertyOrderPair(string name, int order) {
			_order = order;
			_name = name;
		}

		/// <summary>
		/// Sorts by _order ascending, then by culture-sensitive name comparison. obj must be a
		/// PropertyOrderPair, or the cast throws.
		/// </summary>
		public int CompareTo(object obj) {
			int otherOrder = ((PropertyOrderPair)obj)._order;
			if (otherOrder == _order) {
				string otherName = ((PropertyOrderPair)obj)._name;
				return string.Compare(_name, otherName);
			}
			else if (otherOrder > _order) {
				return -1;
			}
			else {
				return 1;
			}
		}
	}
}
