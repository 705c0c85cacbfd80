// Stand-in for MvvmValidation: required-field rules on view model properties.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace MvvmValidation
{
    public class ValidationError
    {
        public object Target { get; set; }
        public string ErrorText { get; set; }
    }

    public class ValidationResult
    {
        public IList<ValidationError> ErrorList { get; } = new List<ValidationError>();
        public bool IsValid => ErrorList.Count == 0;
    }

    public class ValidationHelper
    {
        private readonly List<Func<ValidationError>> _rules = new List<Func<ValidationError>>();

        /// <summary>The property fails when it is null or, for text, empty or blank.</summary>
        public void AddRequiredRule(Expression<Func<object>> propertyExpression, string errorMessage)
        {
            var body = propertyExpression.Body is UnaryExpression unary ? unary.Operand : propertyExpression.Body;
            var name = ((MemberExpression)body).Member.Name;
            var getter = propertyExpression.Compile();
            _rules.Add(() =>
            {
                var value = getter();
                return value == null || (value is string text && string.IsNullOrWhiteSpace(text))
                    ? new ValidationError { Target = name, ErrorText = errorMessage }
                    : null;
            });
        }

        public ValidationResult ValidateAll()
        {
            var result = new ValidationResult();
            foreach (var error in _rules.Select(rule => rule()).Where(e => e != null))
                result.ErrorList.Add(error);
            return result;
        }
    }
}
