using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using NORNEZA.Migrations;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace NORNEZA.Infrastructure.Core
{
    /// <summary>
    /// Base of the job controllers: runs a job and reads and writes rows on the request's
    /// MigrationContext. What the NoCommit members stage is saved by the next commit; inside
    /// UnifiedCommit every write, committing members included, is saved in one transaction.
    /// </summary>
    public abstract class NORNEZAApiController<T> : ControllerBase where T : EntityBase
    {
        private bool unifiedCommit;

        protected MigrationContext Context => HttpContext.RequestServices.GetRequiredService<MigrationContext>();

        /// <summary>
        /// Runs the job: success with its value, or failure with the exception's message.
        /// </summary>
        protected JsonActionResult<TResult> SafeExecute<TResult>(Func<TResult> action)
        {
            try
            {
                return new JsonActionResult<TResult> { IsSuccessful = true, Data = action() };
            }
            catch (Exception ex)
            {
                return new JsonActionResult<TResult> { IsSuccessful = false, ErrorMessage = ex.Message };
            }
        }

        protected void ThrowError(string errorCode)
        {
            throw new Exception(errorCode);
        }

        #region 查询
        protected IEnumerable<TEntity> GetEntities<TEntity>(Expression<Func<TEntity, bool>> expression = null, BaseFilter filter = null, params string[] include) where TEntity : EntityBase
        {
            return Query(expression, filter, include).ToList();
        }

        protected TEntity GetEntity<TEntity>(Expression<Func<TEntity, bool>> expression) where TEntity : EntityBase
        {
            return Query(expression, null, null).FirstOrDefault();
        }

        /// <summary>
        /// The row with this ID, or null where the text is no ID or no row has it.
        /// </summary>
        protected TEntity GetEntity<TEntity>(string id) where TEntity : EntityBase
        {
            if (!Guid.TryParse(id, out Guid key))
                return null;
            return GetEntity<TEntity>(e => e.ID == key);
        }

        /// <summary>
        /// The row whose ID is the key. No cache server is part of this program, so it is read
        /// from the database.
        /// </summary>
        protected TEntity GetEntityByRedis<TEntity>(string key, Guid? orgId) where TEntity : EntityBase
        {
            return GetEntity<TEntity>(key);
        }

        /// <summary>
        /// One page of the matching rows, ordered by the filter's Sort field and Order.
        /// </summary>
        protected PagedActionResult<TEntity> GetOrderPageEntities<TEntity>(Expression<Func<TEntity, bool>> expression, BasePageFilter filter, params string[] include) where TEntity : EntityBase
        {
            var query = Query(expression, filter, include);
            if (!string.IsNullOrEmpty(filter.Sort))
            {
                var parameter = Expression.Parameter(typeof(TEntity));
                var property = Expression.Property(parameter, filter.Sort);
                var orderBy = filter.Order == DbOrder.Desc ? nameof(Queryable.OrderByDescending) : nameof(Queryable.OrderBy);
                query = query.Provider.CreateQuery<TEntity>(Expression.Call(typeof(Queryable), orderBy,
                    new[] { typeof(TEntity), property.Type }, query.Expression, Expression.Lambda(property, parameter)));
            }
            query = query.Skip((filter.PageIndex - 1) * filter.Limit).Take(filter.Limit);
            return new PagedActionResult<TEntity> { Data = query.ToList() };
        }

        private IQueryable<TEntity> Query<TEntity>(Expression<Func<TEntity, bool>> expression, BaseFilter filter, string[] include) where TEntity : EntityBase
        {
            IQueryable<TEntity> query = Context.Set<TEntity>().AsNoTracking();
            var paths = (include ?? Array.Empty<string>()).Concat(filter?.Include ?? Array.Empty<string>());
            // Navigations named in SelectField are loaded with the rows.
            paths = paths.Concat((filter?.SelectField ?? Array.Empty<string>()).Select(f => NavigationPath(typeof(TEntity), f)));
            foreach (var path in paths.Where(p => !string.IsNullOrEmpty(p)).Distinct())
                query = query.Include(path);
            if (filter?.OrgId != null)
                query = query.Where(e => e.ORG_ID == filter.OrgId);
            if (expression != null)
                query = query.Where(expression);
            // Rows come ordered by the filter's Orders fields, ascending.
            IOrderedQueryable<TEntity> ordered = null;
            foreach (var field in (filter?.Orders ?? new List<DataOrder>()).Select(o => o.Field))
                ordered = ordered == null ? query.OrderBy(e => EF.Property<object>(e, field)) : ordered.ThenBy(e => EF.Property<object>(e, field));
            query = ordered ?? query;
            return query;
        }
        #endregion

        #region 保存
        /// <summary>
        /// Everything the action writes is saved in one transaction at its end.
        /// </summary>
        protected void UnifiedCommit(Action action)
        {
            if (unifiedCommit)
            {
                action();
                return;
            }
            using IDbContextTransaction transaction = Context.Database.BeginTransaction();
            unifiedCommit = true;
            try
            {
                action();
                Context.SaveChanges();
                transaction.Commit();
            }
            finally
            {
                unifiedCommit = false;
                Context.ChangeTracker.Clear();
            }
        }

        protected void AddEntityNoCommit<TEntity>(TEntity entity) where TEntity : EntityBase
        {
            Stage(entity, EntityState.Added);
        }

        protected void BantchAddEntityNoCommit<TEntity>(IEnumerable<TEntity> entities) where TEntity : EntityBase
        {
            foreach (var entity in entities)
                Stage(entity, EntityState.Added);
        }

        protected void UpdateEntity<TEntity>(TEntity entity, params string[] fields) where TEntity : EntityBase
        {
            UpdateEntityNoCommit(entity, fields);
            Commit();
        }

        protected void UpdateEntityNoCommit<TEntity>(TEntity entity, params string[] fields) where TEntity : EntityBase
        {
            BantchUpdateEntityNoCommit(new[] { entity }, fields);
        }

        protected void BantchUpdateEntity<TEntity>(IEnumerable<TEntity> entities, params string[] fields) where TEntity : EntityBase
        {
            BantchUpdateEntityNoCommit(entities, fields);
            Commit();
        }

        /// <summary>
        /// Updates the named columns, or all of them where none is named. A row whose ID is not
        /// stored yet is inserted.
        /// </summary>
        protected void BantchUpdateEntityNoCommit<TEntity>(IEnumerable<TEntity> entities, params string[] fields) where TEntity : EntityBase
        {
            var list = entities.ToList();
            var ids = list.Select(e => e.ID).ToList();
            var stored = Context.Set<TEntity>().Where(e => ids.Contains(e.ID)).Select(e => e.ID).ToHashSet();
            foreach (var entity in list)
            {
                if (!stored.Contains(entity.ID))
                {
                    Stage(entity, EntityState.Added);
                }
                else if (fields == null || fields.Length == 0)
                {
                    Stage(entity, EntityState.Modified);
                }
                else
                {
                    var entry = Stage(entity, EntityState.Unchanged);
                    foreach (var field in fields)
                        entry.Property(field).IsModified = true;
                }
            }
        }

        /// <summary>
        /// Inserts the new rows and updates the stored ones.
        /// </summary>
        protected void BantchSaveEntityNoCommit<TEntity>(IEnumerable<TEntity> entities) where TEntity : EntityBase
        {
            BantchUpdateEntityNoCommit(entities);
        }

        protected void DeleteEntity<TEntity>(Expression<Func<TEntity, bool>> expression) where TEntity : EntityBase
        {
            DeleteEntityNoCommit(expression);
        }

        /// <summary>
        /// Deletes every row that matches, of all organisations. Inside UnifiedCommit it is part of
        /// its transaction.
        /// </summary>
        protected void DeleteEntityNoCommit<TEntity>(Expression<Func<TEntity, bool>> expression) where TEntity : EntityBase
        {
            Context.Set<TEntity>().Where(expression).ExecuteDelete();
        }

        protected void BantchDeleteEntityNoCommit<TEntity>(List<Guid> ids) where TEntity : EntityBase
        {
            DeleteEntityNoCommit<TEntity>(e => ids.Contains(e.ID));
        }

        private Microsoft.EntityFrameworkCore.ChangeTracking.EntityEntry<TEntity> Stage<TEntity>(TEntity entity, EntityState state) where TEntity : EntityBase
        {
            // States are set row by row: the rows' loaded navigations are not written with them.
            Context.ChangeTracker.AutoDetectChangesEnabled = false;
            var tracked = Context.Set<TEntity>().Local.FirstOrDefault(e => e.ID == entity.ID && !ReferenceEquals(e, entity));
            if (tracked != null)
                Context.Entry(tracked).State = EntityState.Detached;
            var entry = Context.Entry(entity);
            entry.State = state;
            return entry;
        }

        private void Commit()
        {
            if (unifiedCommit)
                return;
            Context.SaveChanges();
            Context.ChangeTracker.Clear();
        }
        #endregion

        /// <summary>The request's database context, for queries run outside EF on its connection.</summary>
        protected MigrationContext DBContext => Context;

        protected AjaxResult Success(object data)
        {
            return new AjaxResult { IsSuccessful = true, Data = data };
        }

        protected AjaxResult Error(string message)
        {
            return new AjaxResult { IsSuccessful = false, ErrorMessage = message };
        }

        protected void BatchDeleteEntityByDataListNoCommit<TEntity>(IEnumerable<TEntity> entities) where TEntity : EntityBase
        {
            BantchDeleteEntityNoCommit<TEntity>(entities.Select(e => e.ID).ToList());
        }

        /// <summary>The organisation of the caller.</summary>
        protected Guid? GetOrgId()
        {
            return NORNEZA.Infrastructure.Api.AppContext.CurrentSession.OrgId;
        }

        /// <summary>
        /// Updates the rows, inserting those not stored yet; with commit they are saved (inside
        /// UnifiedCommit, at its end).
        /// </summary>
        protected void UpdateEntity<TEntity>(IEnumerable<TEntity> entities, bool commit) where TEntity : EntityBase
        {
            BantchUpdateEntityNoCommit(entities);
            if (commit)
                Commit();
        }

        /// <summary>
        /// How many rows match, scoped to filter.OrgId where one is given.
        /// </summary>
        protected int GetCount<TEntity>(Expression<Func<TEntity, bool>> expression, BaseFilter filter = null) where TEntity : EntityBase
        {
            return Query(expression, filter, null).Count();
        }

        /// <summary>
        /// Deletes the rows with these IDs. Inside UnifiedCommit it is part of its transaction.
        /// </summary>
        protected void BantchDeleteEntity<TEntity>(List<Guid> ids) where TEntity : EntityBase
        {
            BantchDeleteEntityNoCommit<TEntity>(ids);
        }

        /// <summary>
        /// Runs the job as SafeExecute does; a failed result carries the given code.
        /// </summary>
        protected JsonActionResult<TResult> SafeExecute<TResult>(Func<TResult> action, int errCode)
        {
            var result = SafeExecute(action);
            if (!result.IsSuccessful)
                result.ErrCode = errCode;
            return result;
        }

        /// <summary>
        /// The matching rows, ordered by the filter's Orders fields where it names some, else by
        /// their creation time.
        /// </summary>
        protected IEnumerable<TEntity> GetOrderEntities<TEntity>(Expression<Func<TEntity, bool>> expression, BaseFilter filter = null, params string[] include) where TEntity : EntityBase
        {
            var query = Query(expression, filter, include);
            return (filter?.Orders?.Any() == true ? query : query.OrderBy(e => e.CREATE_TIME)).ToList();
        }

        /// <summary>
        /// The row with this ID, with the include paths loaded, or null.
        /// </summary>
        protected TEntity GetEntity<TEntity>(Guid id, params string[] include) where TEntity : EntityBase
        {
            return Query<TEntity>(e => e.ID == id, null, include).FirstOrDefault();
        }

        protected MigrationContext GetDbContext()
        {
            return Context;
        }

        /// <summary>The name business log entries of this controller go under.</summary>
        protected string BusinessName => ControllerContext.ActionDescriptor.ControllerName;

        /// <summary>The name of each action a business log entry records.</summary>
        protected Dictionary<NORNEZA.Infrastructure.Enums.OperateType, string> LogActionDic()
        {
            return new Dictionary<NORNEZA.Infrastructure.Enums.OperateType, string>
            {
                [NORNEZA.Infrastructure.Enums.OperateType.FinishMeeting] = "结束会议",
                [NORNEZA.Infrastructure.Enums.OperateType.WaitingMeetingM] = "转待召开会议",
            };
        }

        /// <summary>
        /// The controller's own reads and writes, for the code that calls them as a service's.
        /// </summary>
        protected EntityService _entityService => new EntityService(this);

        protected EntityService _userService => _entityService;

        public class EntityService
        {
            private readonly NORNEZAApiController<T> controller;

            public EntityService(NORNEZAApiController<T> controller)
            {
                this.controller = controller;
            }

            public void BantchAddEntityNoCommit<TEntity>(IEnumerable<TEntity> entities) where TEntity : EntityBase
            {
                controller.BantchAddEntityNoCommit(entities);
            }

            /// <summary>
            /// Saves at once, or at the end of the UnifiedCommit it is called in.
            /// </summary>
            public void BantchAddEntity<TEntity>(IEnumerable<TEntity> entities) where TEntity : EntityBase
            {
                controller.BantchAddEntityNoCommit(entities);
                controller.Commit();
            }

            public void BantchUpdateEntityNoCommit<TEntity>(IEnumerable<TEntity> entities) where TEntity : EntityBase
            {
                controller.BantchUpdateEntityNoCommit(entities);
            }

            /// <summary>
            /// The rows of the organisation with these IDs, with the include paths loaded.
            /// </summary>
            public IEnumerable<TEntity> BantchGetEntities<TEntity>(List<Guid> ids, Guid? orgId, params string[] include) where TEntity : EntityBase
            {
                return controller.GetEntities<TEntity>(e => ids.Contains(e.ID), new BaseFilter(orgId), include);
            }

            public IEnumerable<TEntity> BantchGetEntities<TEntity>(List<Guid?> ids, Guid? orgId, params string[] include) where TEntity : EntityBase
            {
                return controller.GetEntities<TEntity>(e => ids.Contains(e.ID), new BaseFilter(orgId), include);
            }
        }

        /// <summary>
        /// Answers the value itself as the response body.
        /// </summary>
        protected HttpResponseMessageWrapper<TValue> ResponseMessage<TValue>(TValue value)
        {
            return new HttpResponseMessageWrapper<TValue>(value);
        }

        /// <summary>
        /// Inserts the row at once; inside UnifiedCommit it is saved with the rest.
        /// </summary>
        protected void AddEntity<TEntity>(TEntity entity) where TEntity : EntityBase
        {
            AddEntityNoCommit(entity);
            Commit();
        }

        /// <summary>
        /// The leading navigations of a SelectField entry ("Nav_Team" of "Nav_Team.NAME"), as far
        /// as the model has them.
        /// </summary>
        private string NavigationPath(Type type, string field)
        {
            var entity = Context.Model.FindEntityType(type);
            var names = new List<string>();
            foreach (var name in field.Split('.'))
            {
                var navigation = entity?.FindNavigation(name);
                if (navigation == null)
                    break;
                names.Add(name);
                entity = navigation.TargetEntityType;
            }
            return string.Join(".", names);
        }
    }
}
