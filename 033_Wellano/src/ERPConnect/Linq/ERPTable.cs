/*
 * Implements a LINQ query provider that turns a chain of Where, Select, Take, Skip, OrderBy/ThenBy
 * and Count/First/Last calls into a single ReadTable request on an R3Connection. Each CreateQuery
 * call copies the state built so far into a new ERPTable for the element type, then applies one
 * more operator: a where text, row limits, a sort list, a compiled projection or a single-record
 * flag. Enumeration, Execute or GetList runs BeginExecuteQuery, which derives the table, the
 * fields and the filter from attributes on the entity type, runs the read and sorts the returned
 * DataTable locally. Rows are then mapped onto objects by AssignResultProperty, and
 * EndExecuteQuery closes the connection only when the data context asks for that. The
 * property-name set is passed by reference from copy to copy, not duplicated.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;

using ERPConnect.Utils;

// ReSharper disable All

namespace ERPConnect.Linq
{
	/// <summary>
	/// Serves as both the queryable and its own provider, so every LINQ operator applied to an
	/// instance comes back to that instance's CreateQuery.
	/// </summary>
	public class ERPTable<TEntity> :
		IOrderedQueryable<TEntity>,
		IOrderedQueryable, IQueryProvider, IListSource
	{
		#region Member variables

		/// <summary>
		/// Type whose attributes name the table and columns; it starts as TEntity and is switched
		/// by Select to the lambda's source type, so reads still target the entity while TEntity
		/// becomes the projected type.
		/// </summary>
		private Type _originalType;
		/// <summary>
		/// Accumulated where-clause text; each Where or predicate adds one parenthesised group
		/// joined with AND.
		/// </summary>
		private string? _query;
		/// <summary>
		/// Zero means no limit; BeginExecuteQuery passes skip and take on only when they are
		/// greater than zero.
		/// </summary>
		private int _skip;
		private int _take;
		/// <summary>
		/// Comma-separated sort list such as "A, B DESC", applied to the DataTable's DefaultView
		/// after the read rather than sent with the request.
		/// </summary>
		private string? _orderBy;
		/// <summary>
		/// Compiled Select lambda, invoked once per row with a filled instance of _originalType.
		/// </summary>
		private Delegate? _projection;
		/// <summary>
		/// Property names of _originalType recorded by BuildProjection; the same set instance is
		/// handed to every copy made in CreateQuery.
		/// </summary>
		private HashSet<string> _properties = new();

		/// <summary>
		/// Set only through the context constructor; EndExecuteQuery reads it to decide whether to
		/// close the connection.
		/// </summary>
		private ERPDataContext? _erpDataContext;

		// enables single record processing (first, last)
		private bool _count, _first, _firstOrDefault, _last, _lastOrDefault;

		#endregion Member variables

		#region Properties

		public R3Connection Connection { get; private set; }
		public TextWriter? Log { get; set; }

		public Expression Expression
		{
			// The query root is a constant holding this table, so Queryable operators build method
			// calls over it and route them back through Provider to CreateQuery.
			get { return Expression.Constant(this); }
		}

		public Type ElementType
		{
			get { return typeof(TEntity); }
		}

		public bool ContainsListCollection
		{
			get { return true; }
		}

		IQueryProvider IQueryable.Provider
		{
			get { return this; }
		}

		#endregion Properties

		#region Constructors

		public ERPTable(R3Connection connection)
			: this(connection, null)
		{}

		public ERPTable(R3Connection connection, TextWriter? log)
		{
			_originalType = typeof(TEntity);
			Connection = connection;
			Log = log;
		}

		public ERPTable(ERPDataContext context)
			: this(context.Connection, context.Log)
		{
			_erpDataContext = context;
		}

		#endregion Constructors

		#region Public methods

		/// <summary>
		/// Looks only at the outermost method call; the source argument is not walked because the
		/// earlier operators' state already sits in this instance's fields.
		/// </summary>
		public IQueryable<TElement> CreateQuery<TElement>(Expression expression)
		{
			ERPTable<TElement> q =
				new ERPTable<TElement>(Connection, Log)
				{
					_query = _query,
					_skip = _skip,
					_take = _take,
					_orderBy = _orderBy,
					_projection = _projection,
					_properties = _properties,
					_originalType = _originalType,
					_erpDataContext = _erpDataContext,
					_count = _count,
					_first = _first,
					_firstOrDefault = _firstOrDefault,
					_last = _last,
					_lastOrDefault = _lastOrDefault
				};

			if (expression is not MethodCallExpression callExpression)
				throw new NotSupportedException(expression.ToString());

			// A Count or First/Last call that carries a predicate adds it to the filter before the
			// flag is set below, e.g. First(x => x.A == "1") adds "( A = '1' )".
			if (callExpression.Arguments.Count > 1
			    && callExpression.Method.Name is "Count" or "LongCount" or "First" or "FirstOrDefault" or "Last" or "LastOrDefault")
				q.BuildQuery(
					(((UnaryExpression) callExpression.Arguments[1]).Operand as LambdaExpression)!);

			switch (callExpression.Method.Name)
			{
				case "Where":
					q.BuildQuery(
						(((UnaryExpression) callExpression.Arguments[1]).Operand as LambdaExpression)!);
					break;

				case "Select":
					q.BuildProjection(
						(((UnaryExpression) callExpression.Arguments[1]).Operand as LambdaExpression)!);
					break;

				case "Take":
					switch (callExpression.Arguments[1])
					{
						case MemberExpression expr:
							if (expr.Type != typeof(int))
								throw new NotSupportedException("Unsupported member expression type for Take method.");
							
							// A captured variable or field is compiled and evaluated now, so its
							// value at query construction is the one used.
							q._take = (int) Expression.Lambda(expr).Compile().DynamicInvoke();
							break;
						
						default:
							// Any argument that is neither a member nor a constant fails the cast
							// here.
							q._take = Convert.ToInt32(
								((ConstantExpression) callExpression.Arguments[1]).Value,
								CultureInfo.InvariantCulture);
							break;
					}

					break;

				case "Skip":
					switch (callExpression.Arguments[1])
					{
						case MemberExpression expr:
							if (expr.Type != typeof(int))
								throw new NotSupportedException("Unsupported member expression type for Skip method.");
							
							q._skip = (int) Expression.Lambda(expr).Compile().DynamicInvoke();
							break;
						
						default:
							q._skip = Convert.ToInt32(
								((ConstantExpression) callExpression.Arguments[1]).Value,
								CultureInfo.InvariantCulture);
							break;
					}
					break;

				// OrderBy and ThenBy both append to the same sort list; OrderBy does not clear
				// keys added earlier.
				case "OrderBy":
					q.BuildOrderBy(
						(((UnaryExpression) callExpression.Arguments[1]).Operand as LambdaExpression)!,
						false);
					break;

				case "OrderByDescending":
					q.BuildOrderBy(
						(((UnaryExpression) callExpression.Arguments[1]).Operand as LambdaExpression)!,
						true);
					break;

				case "ThenBy":
					q.BuildOrderBy(
						(((UnaryExpression) callExpression.Arguments[1]).Operand as LambdaExpression)!,
						false);
					break;

				case "ThenByDescending":
					q.BuildOrderBy(
						(((UnaryExpression) callExpression.Arguments[1]).Operand as LambdaExpression)!,
						true);
					break;

				// These cases only set a flag; Execute reads the flags to choose how to run the
				// query.
				case "Count":
				case "LongCount":
					q._count = true;
					break;

				case "First":
					q._first = true;
					break;

				case "FirstOrDefault":
					q._firstOrDefault = true;
					break;

				case "Last":
					q._last = true;
					break;

				case "LastOrDefault":
					q._lastOrDefault = true;
					break;

				default:
					throw new NotSupportedException(
						"Unsupported method detected: " + callExpression.Method.Name);
			}

			// Nothing has been read yet; the read happens when the result is enumerated or
			// executed.
			return q;
		}

		public IQueryable CreateQuery(Expression expression)
		{
			return CreateQuery<TEntity>(expression);
		}

		/// <summary>
		/// Every enumeration runs a fresh read against the connection.
		/// </summary>
		public IEnumerator<TEntity> GetEnumerator()
		{
			return GetResults();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		#endregion Public methods

		#region Query build methods

		/// <summary>
		/// Turns a predicate body into where text and appends it. An always-true Compare condition
		/// yields "(  )", the empty string wrapped by ParseQuery, and is dropped here.
		/// </summary>
		private void BuildQuery(LambdaExpression? le)
		{
			StringBuilder sb = new StringBuilder();
			ParseQuery(le!.Body, sb);
			string sqlSelect = sb.ToString();
			if (string.IsNullOrEmpty(sqlSelect) || sqlSelect == "(  )")
				return;

			// Two Where calls on A and B give "( A = '1' ) AND ( B = '2' )".
			if (string.IsNullOrEmpty(_query)) _query = sb.ToString();
			else _query = _query + " AND " + sb.ToString();
		}

		/// <summary>
		/// Recursive: every node is wrapped in "( " and " )", And/Or become AND/OR between the
		/// translated sides, and comparisons go to GetCondition. For example, x.A == "1" &amp;&amp;
		/// x.B == "2" becomes "( ( A = '1' ) AND ( B = '2' ) )".
		/// </summary>
		private void ParseQuery(Expression e, StringBuilder sb)
		{
			sb.Append("( ");
			switch (e)
			{
				case BinaryExpression expr:
				{
					BinaryExpression be = expr;
					switch (be.NodeType)
					{
						case ExpressionType.And:
						case ExpressionType.AndAlso:
							ParseQuery(be.Left, sb);
							sb.Append(" AND ");
							ParseQuery(be.Right, sb);
							break;

						case ExpressionType.Or:
						case ExpressionType.OrElse:
							ParseQuery(be.Left, sb);
							sb.Append(" OR ");
							ParseQuery(be.Right, sb);
							break;

						default:
							sb.Append(GetCondition(be));
							break;
					}

					break;
				}

				case UnaryExpression expr:
				{
					UnaryExpression unary = expr;
					// Only logical negation is accepted; any other unary node at this level, such
					// as a conversion, throws.
					if (unary.NodeType != ExpressionType.Not)
						throw new NotSupportedException(
							"Unsupported query operator detected: " + unary.NodeType);
					
					sb.Append(" NOT ");
					ParseQuery(unary.Operand, sb);
					break;
				}

				case MethodCallExpression expr:
				{
					MethodCallExpression mce = expr;
					MemberExpression? objectmember = mce.Object as MemberExpression;

					// The string method's argument is compiled and evaluated locally, so it must
					// be computable without the row parameter; the receiver must be an entity
					// member.
					if (mce.Method.DeclaringType == typeof(string))
					{
						switch (mce.Method.Name)
						{
							case "Equals":
								string toequal = Expression.Lambda(mce.Arguments[0])
									.Compile().DynamicInvoke()!.ToString();
								sb.AppendFormat(
									"{0} = '{1}'",
									GetFieldName(objectmember!.Member),
									EscapeValue(toequal));
								break;

							case "Contains":
								string tocontain = Expression.Lambda(mce.Arguments[0])
									.Compile().DynamicInvoke()!.ToString();
								// Contains with "ab" gives "FIELD LIKE '%ab%'"; StartsWith and
								// EndsWith below keep only the trailing or leading wildcard.
								sb.AppendFormat(
									"{0} LIKE '%{1}%'",
									GetFieldName(objectmember!.Member),
									EscapeValue(tocontain));
								break;

							case "StartsWith":
								string tostart = Expression.Lambda(mce.Arguments[0])
									.Compile().DynamicInvoke()!.ToString();
								sb.AppendFormat(
									"{0} LIKE '{1}%'",
									GetFieldName(objectmember!.Member),
									EscapeValue(tostart));
								break;

							case "EndsWith":
								string toend = Expression.Lambda(mce.Arguments[0])
									.Compile().DynamicInvoke()!.ToString();
								sb.AppendFormat(
									"{0} LIKE '%{1}'",
									GetFieldName(objectmember!.Member),
									EscapeValue(toend));
								break;

							default:
								throw new NotSupportedException(
									"Unsupported string filtering method detected: " + mce.Method.Name);
						}

						break;
					}

					// InList takes an entity member and either an inline array of string constants
					// or any expression that evaluates to a string array; x.K.InList("A", "B")
					// becomes "K IN ('A', 'B')".
					if (mce.Method.DeclaringType == typeof(ERPExtensions))
					{
						if (mce.Method.Name != "InList")
							throw new NotSupportedException(
								"Unsupported filtering method detected: " + mce.Method.Name);

						objectmember = mce.Arguments[0] as MemberExpression;
						if (objectmember == null)
							throw new NotSupportedException("Unsupported filtering expression detected");

						string[] values;
						if (mce.Arguments[1] is NewArrayExpression)
						{
							values = GetArrayValues(mce.Arguments[1] as NewArrayExpression)!;
						}
						else
						{
							values = (string[]) Expression.Lambda(mce.Arguments[1]).Compile().DynamicInvoke()!;
						}

						// An empty list would produce "IN ()", so it is rejected before any text
						// is written.
						if (values.Length == 0)
							throw new Exception("Method InList requires at least one argument");

						sb.Append(GetFieldName(objectmember.Member)).Append(" IN (");
						for (int i = 0; i < values.Length; i++)
						{
							sb.AppendFormat("'{0}'", EscapeValue(values[i]));
							if (i < values.Length - 1)
								sb.Append(", ");
						}

						sb.Append(")");
						break;
					}

					throw new NotSupportedException("Unsupported query expression detected");
				}

				default:
					throw new NotSupportedException("Unsupported query expression detected");
			}
			sb.Append(" )");
		}

		/// <summary>
		/// Doubles single quotes so the value stays inside its quoted literal, e.g. O'Neil becomes
		/// O''Neil; null passes through as null.
		/// </summary>
		private static string? EscapeValue(string? value)
		{
			return value?.Replace("'", "''");
		}

		/// <summary>
		/// Accepts only string constants as elements; any computed element throws
		/// NotSupportedException.
		/// </summary>
		private string?[]? GetArrayValues(NewArrayExpression? e)
		{
			List<string?> list = new List<string?>();
			if (e!.Expressions.Count > 0)
			{
				foreach (Expression element in e.Expressions)
				{
					if (element.NodeType != ExpressionType.Constant || element.Type != typeof(string))
						throw new NotSupportedException("Unsupported array expression");

					list.Add(((ConstantExpression) element).Value.ToString());
				}
			}

			return list.ToArray();
		}

		/// <summary>
		/// Finds which side of the comparison is the entity member, evaluates the other side
		/// locally and renders "field op 'value'". The member must be declared on _originalType.
		/// When the member is on the right, inverted flips the ordering operators: 5 &lt; x.Qty
		/// becomes "QTY &gt; '5'".
		/// </summary>
		private string GetCondition(BinaryExpression e)
		{
			bool inverted = false;
			string? fld, rgt;
			string? rgt_type = null;
			string? opType = null;

			if (e.Left is MemberExpression expression1
			    && expression1.Member.DeclaringType == _originalType)
			{
				fld = GetFieldName(((MemberExpression) e.Left).Member);
				rgt = Expression.Lambda(e.Right).Compile().DynamicInvoke()!.ToString();
				// The member's type name is kept so decimal values can be normalised below.
				rgt_type = e.Left.Type.Name;
			}
			else if (e.Right is MemberExpression memberExpression
			         && memberExpression.Member.DeclaringType == _originalType)
			{
				inverted = true;
				fld = GetFieldName(((MemberExpression) e.Right).Member);
				rgt = Expression.Lambda(e.Left).Compile().DynamicInvoke()!.ToString();
				rgt_type = e.Right.Type.Name;
			}
			else if (e.Left is MethodCallExpression expression)
			{
				MethodCallExpression callExpression = expression;
				switch (callExpression.Method.Name)
				{
					// Handles comparisons written as Compare(a, b) op constant, under either
					// method name; the entity member may be the first or the second argument.
					case "Compare":
					case "CompareString":
						if (callExpression.Arguments[0] is UnaryExpression unary)
						{
							if (unary.NodeType != ExpressionType.Convert)
								throw new NotSupportedException(
									string.Format("Unsupported string comparison arguments for '{0}'",
										callExpression));

							// A converted first argument is accepted only when it is a member of a
							// parameter named "$it".
							if (unary.Operand is MemberExpression operandMember
							    && (operandMember.Expression as ParameterExpression)?.Name == "$it")
							{
								inverted = false;
								fld = GetFieldName(operandMember.Member);
								rgt = Expression.Lambda(
									callExpression.Arguments[1]).Compile().
									DynamicInvoke()!.ToString();
							}
							else
							{
								throw new NotSupportedException(string.Format(
									"Unsupported string comparison arguments for '{0}' (Convert)",
									callExpression));
							}
						}
						else if (callExpression.Arguments[0] is MemberExpression leftArgument)
						{
							inverted = false;
							fld = GetFieldName(leftArgument.Member);
							rgt = Expression.Lambda(
								callExpression.Arguments[1]).Compile().
								DynamicInvoke()!.ToString();
						}
						else if (callExpression.Arguments[1] is MemberExpression rightArgument)
						{
							inverted = true;
							fld = GetFieldName(rightArgument.Member);
							rgt = Expression.Lambda(
								callExpression.Arguments[0]).Compile().
								DynamicInvoke()!.ToString();
						}
						else
						{
							throw new NotSupportedException("Unsupported string comparison arguments");
						}

						// Rewrites Compare(f, v) op c as a direct comparison on f. With c = 1, ==
						// and >= become f > v, while < and != become f <= v. With c = -1, == and
						// <= become f < v, while > and != become f >= v. With c = 0 the operator
						// is used unchanged.
						if (callExpression.Method.Name == "Compare")
						{
							// map the comparison of the Compare result onto a field comparison
							ConstantExpression? compareConstant = e.Right as ConstantExpression;
							// A right side that is not a constant becomes int.MinValue, which the
							// range check below rejects.
							int compareResult = compareConstant != null ? (int) compareConstant.Value : int.MinValue;

							if (compareResult != -1 && compareResult != 0 && compareResult != 1)
								throw new InvalidProgramException(
									"Right expression must be a constant value of -1, 0 or 1 for String.Compare method");

							if (compareResult == 0)
							{
								if (!new[]
								    {
									    ExpressionType.GreaterThan, ExpressionType.Equal, ExpressionType.LessThan,
									    ExpressionType.GreaterThanOrEqual, ExpressionType.LessThanOrEqual,
									    ExpressionType.NotEqual
								    }.Contains(e.NodeType))
									throw new InvalidProgramException("Invalid arguments for String.Compare method");
							}
							else if (compareResult == 1)
							{
								switch (e.NodeType)
								{
									case ExpressionType.GreaterThan:
										throw new InvalidOperationException("Arguments for Compare method are invalid");
									case ExpressionType.Equal:
									case ExpressionType.GreaterThanOrEqual:
										opType = "GreaterThan";
										break;
									case ExpressionType.LessThan:
									case ExpressionType.NotEqual:
										opType = "LessThanOrEqual";
										break;
									case ExpressionType.LessThanOrEqual:
										// Compare(...) <= 1 holds for every row, so no condition
										// is emitted; the empty result is dropped by BuildQuery
										// when it is the whole predicate.
										return string.Empty;
								}
							}
							else
							{
								switch (e.NodeType)
								{
									case ExpressionType.LessThan:
										throw new InvalidOperationException("Arguments for Compare method are invalid");
									case ExpressionType.GreaterThan:
									case ExpressionType.NotEqual:
										opType = "GreaterThanOrEqual";
										break;
									case ExpressionType.Equal:
									case ExpressionType.LessThanOrEqual:
										opType = "LessThan";
										break;
									case ExpressionType.GreaterThanOrEqual:
										// Compare(...) >= -1 holds for every row, so it is
										// likewise emitted as no condition.
										return string.Empty;
								}
							}
						}

						break;

					// Compares the member wrapped in ToSAPDate with the right side's evaluated
					// string; rgt_type stays null here, so no decimal normalising applies.
					case "ToSAPDate":
						if (callExpression.Arguments[0] is MemberExpression)
						{
							// Date comparison
							inverted = false;
							fld = GetFieldName(((MemberExpression) callExpression.Arguments[0]).Member);
							rgt = Expression.Lambda(e.Right).Compile().DynamicInvoke()!.ToString();
						}
						else
						{
							throw new NotSupportedException("Unsupported argument");
						}

						break;

					default:
						throw new NotSupportedException(
							"Unsupported condition method detected: " + callExpression.Method.Name);
				}
			}
			else
			{
				throw new NotSupportedException(
					"A filtering expression should contain an entity member selection expression");
			}

			// escape the right side value
			if (rgt != null)
			{
				// Quotes in the value are doubled, as EscapeValue does for string methods.
				rgt = rgt.ToString().Replace("'", "''");

				if (rgt_type == "Decimal")
				{
					// The value came from ToString in the current culture, so it is parsed back in
					// that culture and written invariantly: decimal 1.5 rendered as "1,5" under a
					// comma culture becomes "1.5".
					rgt = decimal.Parse(rgt, CultureInfo.CurrentCulture).ToString(CultureInfo.InvariantCulture.NumberFormat);
				}
			}
			
			// handle the comparison operator
			ExpressionType opr = e.NodeType;
			// A Compare mapping overrides the expression's own operator; the name is parsed into
			// the matching ExpressionType member.
			if (opType != null) opr = (ExpressionType) Enum.Parse(typeof(ExpressionType), opType);

			// Every value is quoted as a literal, numbers included: x.Qty >= 10 becomes "QTY >=
			// '10'".
			switch (opr)
			{
				case ExpressionType.Equal:
					return string.Format(CultureInfo.InvariantCulture, "{0} = '{1}'", fld, rgt);
				case ExpressionType.NotEqual:
					return string.Format(CultureInfo.InvariantCulture, "{0} <> '{1}'", fld, rgt);
				case ExpressionType.GreaterThanOrEqual:
					return string.Format(CultureInfo.InvariantCulture,
						(inverted ? "{0} <= '{1}'" : "{0} >= '{1}'"), fld, rgt);
				case ExpressionType.GreaterThan:
					return string.Format(CultureInfo.InvariantCulture,
						(inverted ? "{0} < '{1}'" : "{0} > '{1}'"), fld, rgt);
				case ExpressionType.LessThanOrEqual:
					return string.Format(CultureInfo.InvariantCulture,
						(!inverted ? "{0} <= '{1}'" : "{0} >= '{1}'"), fld, rgt);
				case ExpressionType.LessThan:
					return string.Format(CultureInfo.InvariantCulture,
						(!inverted ? "{0} < '{1}'" : "{0} > '{1}'"),
						fld, rgt);
			}

			throw new NotSupportedException("Unsupported filtering operator detected: " + opr);
		}

		/// <summary>
		/// Uses the Name of the first ERPColumnAttribute on the member, falling back to the
		/// member's own name.
		/// </summary>
		private string GetFieldName(MemberInfo mi)
		{
			if (mi.GetCustomAttributes(typeof(ERPColumnAttribute), false) is ERPColumnAttribute[] columns
			    && columns.Length > 0)
				return columns[0].Name;
			
			return mi.Name;
		}

		/// <summary>
		/// Compiles the Select lambda and makes its parameter type the one that is read and filled,
		/// recording that type's property names so AssignResultProperty can fill an instance before
		/// the projection runs.
		/// </summary>
		private void BuildProjection(LambdaExpression? le)
		{
			_projection = le!.Compile();
			_originalType = le.Parameters[0].Type;
			foreach (var p in _originalType.GetProperties())
			{
				_properties.Add(p.Name);
			}
		}

		/// <summary>
		/// The key must be a direct member access such as x =&gt; x.Name; OrderBy(x =&gt;
		/// x.A).ThenByDescending(x =&gt; x.B) yields "A, B DESC".
		/// </summary>
		private void BuildOrderBy(LambdaExpression le, bool desc)
		{
			MemberExpression? me = le!.Body as MemberExpression;
			string field = GetFieldName(me!.Member);

			if (string.IsNullOrEmpty(_orderBy))
				_orderBy = string.Format(CultureInfo.InvariantCulture, "{0}{1}", field, desc ? " DESC" : string.Empty);
			else
				_orderBy += string.Format(CultureInfo.InvariantCulture, ", {0}{1}", field,
					desc ? " DESC" : string.Empty);
		}

		#endregion

		#region Event methods

		/// <summary>
		/// Builds and runs one ReadTable request. The table name is the ERPTableAttribute Name when
		/// it is set, otherwise the type name. Skip and take are applied by the read itself, so the
		/// local sort orders only the rows that come back.
		/// </summary>
		private DataTable? BeginExecuteQuery()
		{
			string? tableName, where = _query;
			ERPTableAttribute[]? tableAttrs =
				_originalType.GetCustomAttributes(typeof(ERPTableAttribute), false) as ERPTableAttribute[];

			if (tableAttrs is not { Length: > 0 })
				tableName = _originalType.Name;
			else if (!string.IsNullOrEmpty(tableAttrs[0].Name))
				tableName = tableAttrs[0].Name;
			else
				tableName = _originalType.Name;

			// The connection is opened only when Ping reports that it is not usable.
			if (!Connection.Ping()) Connection.Open();

			ReadTable rt = new ReadTable(Connection)
			{
				TableName = tableName
			};
			if (!string.IsNullOrEmpty(where)) rt.WhereClause = where;
			if (_skip > 0) rt.RowSkip = _skip;
			if (_take > 0) rt.RowCount = _take;
			if (tableAttrs is { Length: > 0 } && !string.IsNullOrEmpty(tableAttrs[0].CustomFunctionName))
				rt.SetCustomFunctionName(tableAttrs[0].CustomFunctionName);

			// Each public property of _originalType becomes a requested field, so every property
			// must match a column of the table.
			PropertyInfo[] pi = _originalType.GetProperties();
			for (int i = 0; i < pi.Length; i++)
			{
				ERPColumnAttribute[]? custAttrs =
					pi[i].GetCustomAttributes(typeof(ERPColumnAttribute), false) as ERPColumnAttribute[];
				string line = pi[i].Name;
				if (custAttrs is { Length: > 0 } && !string.IsNullOrEmpty(custAttrs[0].Name))
					line = custAttrs[0].Name;
				
				rt.AddField(line);
			}

			if (Log != null)
			{
				Log.WriteLine("ERPConnect.ReadTable:");
				Log.WriteLine(" => TableName = {0}", tableName);
				Log.WriteLine(" => RowSkip = {0}", _skip);
				Log.WriteLine(" => RowCount = {0}", _take);
				Log.WriteLine(" => WhereClause = {0}", where);
				Log.WriteLine(" => OrderByClause = {0}", _orderBy);
			}

			rt.Run();
			DataTable dt = rt.Result;

			// Sort the data:
			if (!string.IsNullOrEmpty(_orderBy))
			{
				// DataView.Sort refers to DataTable column names, so the names from GetFieldName
				// must match the returned columns.
				dt.DefaultView.Sort = _orderBy;
			}

			return dt;
		}

		/// <summary>
		/// Closes the connection only for tables built from a data context with AutoCloseConnection
		/// set; tables built from a bare connection leave it open.
		/// </summary>
		private void EndExecuteQuery()
		{
			if (_erpDataContext is { AutoCloseConnection: true })
			{
				// close the connection to the SAP system
				Connection.Close();
			}
		}

		#endregion Event methods

		#region Execute methods

		/// <summary>
		/// Counts the rows returned by the read, so all matching rows, up to any Take, are
		/// transferred in order to be counted.
		/// </summary>
		private object? GetResultsCount()
		{
			DataTable? dt = BeginExecuteQuery();
			if (dt == null) return -1;
			int ret = dt.Rows.Count;
			EndExecuteQuery();
			
			return ret;
		}

		/// <summary>
		/// Picks a row from the sorted DefaultView, so First and Last follow any OrderBy. An empty
		/// result throws for First/Last and returns null for the OrDefault forms.
		/// </summary>
		private object? GetResultsSingle()
		{
			DataTable? dt = BeginExecuteQuery();
			if (dt == null) return null;
			int rows = dt.Rows.Count;

			// select the single record from the table
			DataRowView? row = null;
			if (_first || _firstOrDefault)
			{
				if (rows == 0)
				{
					if (_first)
						throw new OperationCanceledException("No first record available");

					// return the default value (null)
					return null;
				}

				row = dt.DefaultView[0];
			}
			else if (_last || _lastOrDefault)
			{
				if (rows == 0)
				{
					if (_last)
						throw new OperationCanceledException("No last record available");

					// return the default value (null)
					return null;
				}

				row = dt.DefaultView[rows - 1];
			}

			EndExecuteQuery();
			if (row == null)
				throw new NotSupportedException(
					"The given expression cannot be evaluated and executed to a single entity object");

			// generate the result object
			object? ret = Activator.CreateInstance(_projection == null ? typeof(TEntity) : _originalType);
			if (_projection == null)
			{
				var properties = typeof(TEntity).GetProperties();
				foreach (var p in properties)
				{
					AssignResultProperty(row, ret, p.Name);
				}

				return (TEntity?) ret;
			}

			foreach (var p in _properties)
			{
				AssignResultProperty(row, ret, p);
			}

			// TEntity of this copy is the projected type, because CreateQuery created the copy for
			// the result element type.
			return (TEntity?) _projection.DynamicInvoke(ret);
		}

		/// <summary>
		/// Iterator body: the read starts at the first MoveNext, not at the call, and
		/// EndExecuteQuery runs only once enumeration reaches the end.
		/// </summary>
		private IEnumerator<TEntity> GetResults()
		{
			DataTable? dt = BeginExecuteQuery();

			if (dt != null)
			{
				foreach (DataRowView dr in dt.DefaultView)
				{
					object? result = Activator.CreateInstance(_projection == null ? typeof(TEntity) : _originalType);
					if (_projection == null)
					{
						var properties = typeof(TEntity).GetProperties();
						foreach (var p in properties)
						{
							AssignResultProperty(dr, result, p.Name);
						}

						yield return (TEntity?) result;
					}
					else
					{
						foreach (var p in _properties)
						{
							AssignResultProperty(dr, result, p);
						}

						yield return (TEntity?) _projection.DynamicInvoke(result);
					}
				}
			}

			EndExecuteQuery();
		}

		/// <exception cref="Exception">cannot convert result to decimal</exception>
		private void AssignResultProperty(DataRowView dr, object? result, string property)
		{
			PropertyInfo? propInfo = _originalType.GetProperty(property);
			string line =
				propInfo!.GetCustomAttributes(typeof(ERPColumnAttribute), false) is ERPColumnAttribute[] attrs &&
				attrs.Length > 0
					? attrs[0].Name
					: property;

			if (propInfo.PropertyType == typeof(int))
			{
				string intVal = Convert.ToString(dr[line], CultureInfo.InvariantCulture).Trim();
				if (string.IsNullOrEmpty(intVal))
					intVal = "0";
				else if (intVal.EndsWith("-", StringComparison.Ordinal))
					intVal = "-" + intVal.TrimEnd("-".ToCharArray());
				
				propInfo.SetValue(result, Convert.ToInt32(intVal, CultureInfo.InvariantCulture.NumberFormat), null);
			}
			else if (propInfo.PropertyType == typeof(double))
			{
				string dblVal = Convert.ToString(dr[line], CultureInfo.InvariantCulture).Trim();
				if (string.IsNullOrEmpty(dblVal))
					dblVal = "0";
				else if (dblVal.EndsWith("-", StringComparison.Ordinal))
					dblVal = "-" + dblVal.TrimEnd("-".ToCharArray());
				
				propInfo.SetValue(result, Convert.ToDouble(dblVal, CultureInfo.InvariantCulture.NumberFormat), null);
			}
			else if (propInfo.PropertyType == typeof(decimal))
			{
				string deciVal = Convert.ToString(dr[line], CultureInfo.InvariantCulture).Trim();
				if (string.IsNullOrEmpty(deciVal))
					deciVal = "0";
				else if (deciVal.EndsWith("-", StringComparison.Ordinal))
					deciVal = "-" + deciVal.TrimEnd("-".ToCharArray());
				try
				{
					propInfo.SetValue(result, Convert.ToDecimal(deciVal, CultureInfo.InvariantCulture.NumberFormat), null);
				}
				catch (Exception e)
				{
					throw new Exception("Cannot convert '" + deciVal + "' to decimal", e);
				}
			}
			else if (propInfo.PropertyType == typeof(float))
			{
				string singlVal = Convert.ToString(dr[line], CultureInfo.InvariantCulture).Trim();
				if (string.IsNullOrEmpty(singlVal))
					singlVal = "0";
				else if (singlVal.EndsWith("-", StringComparison.Ordinal))
					singlVal = "-" + singlVal.TrimEnd("-".ToCharArray());
				
				propInfo.SetValue(result, Convert.ToSingle(singlVal, CultureInfo.InvariantCulture.NumberFormat), null);
			}
			else
			{
				propInfo.SetValue(result, dr[line], null);
			}
		}

		/// <summary>
		/// Rebuilds the query for the result type, then dispatches: int or long results with the
		/// count flag run the count, a result of the entity type runs a single-row read, and
		/// IEnumerable&lt;TEntity&gt; returns the lazy iterator.
		/// </summary>
		public TResult? Execute<TResult>(Expression expression)
		{
			ERPTable<TResult> query = (ERPTable<TResult>) (CreateQuery<TResult>(expression) as object)!;
			if (query._count && typeof(TResult) == typeof(int))
				return (TResult?) query.GetResultsCount();

			if (query._count && typeof(TResult) == typeof(long))
				return (TResult?) (object) Convert.ToInt64(query.GetResultsCount());

			if (typeof(TResult) == typeof(TEntity))
				return (TResult?) query.GetResultsSingle();

			if (typeof(TResult) == typeof(IEnumerable<TEntity>))
				return (TResult) (object) query.GetResults();

			throw new NotSupportedException("The given expression cannot be evaluated and executed");
		}

		/// <summary>
		/// Only the generic Execute is supported; untyped execution always throws.
		/// </summary>
		public object? Execute(Expression expression)
		{
			throw new NotSupportedException("The given expression cannot be evaluated and executed");
		}

		#endregion Execute methods

		#region IListSource Members

		/// <summary>
		/// Materialises all rows into a List for data binding, running the read again on each call.
		/// </summary>
		public IList GetList()
		{
			List<TEntity> collection = new List<TEntity>();
			IEnumerator<TEntity> results = GetResults();

			if (results != null)
			{
				while (results.MoveNext())
				{
					collection.Add(results.Current);
				}
			}

			return collection;
		}

		#endregion
	}
}
