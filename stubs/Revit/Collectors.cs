// Plain stand-in for the Revit API's filtered element collector and element filters (Autodesk.Revit.DB).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
	public class FilteredElementCollector : IEnumerable<Element>
	{
		private IEnumerable<Element> _elements;

		public FilteredElementCollector(Document document) { _elements = document.Elements; }

		public FilteredElementCollector OfClass(Type type) => WherePasses(new ElementClassFilter(type));
		public FilteredElementCollector WhereElementIsElementType() => WherePasses(new ElementIsElementTypeFilter());

		public FilteredElementCollector WherePasses(ElementFilter filter)
		{
			_elements = _elements.Where(filter.PassesFilter);
			return this;
		}

		public IList<Element> ToElements() => _elements.ToList();
		public Element FirstElement() => _elements.FirstOrDefault();
		/// <summary>
		/// Enumerating with no filter applied works here; Revit throws instead.
		/// </summary>
		public IEnumerator<Element> GetEnumerator() => _elements.ToList().GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}

	public abstract class ElementFilter
	{
		public abstract bool PassesFilter(Element element);
	}

	public class ElementClassFilter : ElementFilter
	{
		private readonly Type _type;

		public ElementClassFilter(Type type) { _type = type; }

		public override bool PassesFilter(Element element) => _type.IsInstanceOfType(element);
	}

	public class ElementCategoryFilter : ElementFilter
	{
		private readonly ElementId _category;

		public ElementCategoryFilter(BuiltInCategory category) { _category = new ElementId(category); }

		public override bool PassesFilter(Element element) => element.Category?.Id == _category;
	}

	public class ElementIsElementTypeFilter : ElementFilter
	{
		public override bool PassesFilter(Element element) => element is ElementType;
	}

	public class ElementParameterFilter : ElementFilter
	{
		private readonly FilterRule _rule;

		public ElementParameterFilter(FilterRule rule) { _rule = rule; }

		public override bool PassesFilter(Element element) => _rule.ElementPasses(element);
	}

	public abstract class FilterRule
	{
		public abstract bool ElementPasses(Element element);
	}

	public abstract class FilterableValueProvider
	{
		internal abstract Parameter GetParameter(Element element);
	}

	/// <summary>
	/// Gives the value of a built-in parameter of the element.
	/// </summary>
	public class ParameterValueProvider : FilterableValueProvider
	{
		private readonly ElementId _parameter;

		public ParameterValueProvider(ElementId parameter) { _parameter = parameter; }

		internal override Parameter GetParameter(Element element) => element.get_Parameter((BuiltInParameter)_parameter.IntegerValue);
	}

	public abstract class FilterNumericRuleEvaluator
	{
		internal abstract bool Evaluate(int value, int ruleValue);
	}

	public class FilterNumericEquals : FilterNumericRuleEvaluator
	{
		internal override bool Evaluate(int value, int ruleValue) => value == ruleValue;
	}

	public class FilterElementIdRule : FilterRule
	{
		private readonly FilterableValueProvider _provider;
		private readonly FilterNumericRuleEvaluator _evaluator;
		private readonly ElementId _ruleValue;

		public FilterElementIdRule(FilterableValueProvider valueProvider, FilterNumericRuleEvaluator evaluator, ElementId ruleValue)
		{
			_provider = valueProvider;
			_evaluator = evaluator;
			_ruleValue = ruleValue;
		}

		public override bool ElementPasses(Element element)
		{
			var parameter = _provider.GetParameter(element);
			return parameter != null && parameter.StorageType == StorageType.ElementId && _evaluator.Evaluate(parameter.AsElementId().IntegerValue, _ruleValue.IntegerValue);
		}
	}
}
