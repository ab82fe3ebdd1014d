/*
 * Wraps the remote OrdersRequests REST resource. It can create one request or many, read a
 * filtered list or one request by id, update, lock or unlock, accept and delete, with blocking
 * Sync variants for create and reads. Each method builds a RestSharp request from
 * RoutesManager.OrdersRequests plus a suffix and sends it through JalvovikIOClient.Get(). Apart
 * from the list reads, each method throws JalvovikIOExceptions when the status is not one it
 * accepts. The class keeps no state between calls. Each Try method calls its counterpart and maps
 * any exception to null or false, so the cause of a failure is not passed on.
 */
using CyroNor.JalvovikIO.Objects;
using CyroNor.JalvovikIO.Serialization.ObjectModels;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;

namespace CyroNor.JalvovikIO.Requests.OrdersRequests
{
    public class Helper
    {
        #region Create

        public static async Task<OrdersRequestsObjectModel> Create(OrdersRequestsObjectModel objectModel)
        {
            // Posts one model to the base route; the response body is deserialized back into an
            // OrdersRequestsObjectModel and returned.
            var request = new RestRequest(RoutesManager.OrdersRequests, Method.Post);
            request.AddJsonBody(objectModel);

            var response = await JalvovikIOClient.Get().ExecuteAsync<OrdersRequestsObjectModel>(request);
            if (response.StatusCode != HttpStatusCode.OK)
                throw new JalvovikIOExceptions(response.StatusCode, "Api Error", $"{response.StatusCode} - {response.Content} - {response.StatusDescription}");
            return response.Data;
        }


        public static async Task<List<OrdersRequestsObjectModel>> CreateMany(List<OrdersRequestsObjectModel> objectModels)
        {
            // The AddMany suffix is appended to the base route. The whole list goes in one
            // request, with no chunking.
            var request = new RestRequest(RoutesManager.OrdersRequests + RoutesManager.AddMany, Method.Post);
            request.AddJsonBody(objectModels);

            var response = await JalvovikIOClient.Get().ExecuteAsync<List<OrdersRequestsObjectModel>>(request);
            if (response.StatusCode != HttpStatusCode.OK)
                throw new JalvovikIOExceptions(response.StatusCode, "Api Error", $"{response.StatusCode} - {response.Content} - {response.StatusDescription}");
            return response.Data;
        }


        public static async Task<OrdersRequestsObjectModel> TryCreate(OrdersRequestsObjectModel objectModel)
        {
            try
            {
                // Any exception becomes null, so a null result means either a failed call or a
                // response that deserialized to nothing.
                return await Helper.Create(objectModel);
            }
            catch (Exception)
            {
                return null;
            }
        }


        /// <summary>
        /// Returns null on any exception from CreateMany; the list it would have returned is lost.
        /// </summary>
        public static async Task<List<OrdersRequestsObjectModel>> TryCreateMany(List<OrdersRequestsObjectModel> objectModels)
        {
            try
            {
                return await Helper.CreateMany(objectModels);
            }
            catch (Exception)
            {
                return null;
            }
        }

        #endregion


        #region CreateSync

        public static OrdersRequestsObjectModel CreateSync(OrdersRequestsObjectModel objectModel)
        {
            var request = new RestRequest(RoutesManager.OrdersRequests, Method.Post);
            request.AddJsonBody(objectModel);


            // Blocking counterpart of Create: it uses Execute instead of ExecuteAsync and applies
            // the same 200 OK check.
            var response = JalvovikIOClient.Get().Execute<OrdersRequestsObjectModel>(request);
            if (response.StatusCode != HttpStatusCode.OK)
                throw new JalvovikIOExceptions(response.StatusCode, "Api Error", $"{response.StatusCode} - {response.Content} - {response.StatusDescription}");
            return response.Data;
        }



        public static OrdersRequestsObjectModel TryCreateSync(OrdersRequestsObjectModel objectModel)
        {
            try
            {
                // Any exception from the blocking call is caught and turned into null.
                return Helper.CreateSync(objectModel);
            }
            catch (Exception)
            {
                return null;
            }
        }
        #endregion

        #region Get

        public static async Task<List<OrdersRequestsObjectModel>> GetMany(List<RequestFilter> requestFilters = null)
        {
            // Reads from the /get-ready subroute and adds each filter as a query string parameter.
            var request = new RestRequest($"{RoutesManager.OrdersRequests}/get-ready", Method.Get);
            if (requestFilters != null)
                foreach (var requestFilter in requestFilters)
                {
                    // Filters whose Value is null or empty are skipped. For example, filters
                    // (status, "open") and (client, "") produce only ?status=open, and a null
                    // filter list sends no parameters at all.
                    if (String.IsNullOrEmpty(requestFilter.Value))
                        continue;
                    request.AddParameter(requestFilter.Name, requestFilter.Value, ParameterType.QueryString);
                }

            // Returns response.Data as deserialized, without a status check, so a failed call can
            // return null or an empty list instead of throwing.
            var response = await JalvovikIOClient.Get().ExecuteAsync<List<OrdersRequestsObjectModel>>(request);
            return response.Data;
        }


        public static async Task<List<OrdersRequestsObjectModel>> TryGetMany(List<RequestFilter> requestFilters = null)
        {
            try
            {
                return await GetMany(requestFilters);
            }
            catch (Exception)
            {
                return null;
            }
        }
        #endregion


        #region GetSync

        public static List<OrdersRequestsObjectModel> GetManySync(List<RequestFilter> requestFilters = null)
        {
            // Unlike GetMany, this targets the base OrdersRequests route without /get-ready, using
            // the same rule for skipping empty filters.
            var request = new RestRequest(RoutesManager.OrdersRequests, Method.Get);
            if (requestFilters != null)
                foreach (var requestFilter in requestFilters)
                {
                    if (String.IsNullOrEmpty(requestFilter.Value))
                        continue;
                    request.AddParameter(requestFilter.Name, requestFilter.Value, ParameterType.QueryString);
                }

            // The status is not checked here either; the caller gets whatever was deserialized.
            var response = JalvovikIOClient.Get().Execute<List<OrdersRequestsObjectModel>>(request);
            return response.Data;
        }


        public static List<OrdersRequestsObjectModel> TryGetManySync(List<RequestFilter> requestFilters = null)
        {
            try
            {
                return Helper.GetManySync(requestFilters);
            }
            catch (Exception)
            {
                return null;
            }
        }
        #endregion

        #region Get

        public static async Task<OrdersRequestsObjectModel> Get(String id)
        {
            // The id is placed directly into the path, so an id of "abc" requests
            // OrdersRequests/abc.
            var request = new RestRequest($"{RoutesManager.OrdersRequests}/{id}", Method.Get);

            var response = await JalvovikIOClient.Get().ExecuteAsync<OrdersRequestsObjectModel>(request);
            if (response.StatusCode != HttpStatusCode.OK)
                throw new JalvovikIOExceptions(response.StatusCode, "Api Error", $"{response.StatusCode} - {response.Content} - {response.StatusDescription}");
            return response.Data;
        }

        public static async Task<OrdersRequestsObjectModel> TryGet(String id)
        {
            try
            {
                // Any exception, including a non-OK status thrown by Get, returns null.
                return await Helper.Get(id);
            }
            catch (Exception)
            {
                return null;
            }
        }
        #endregion


        #region GetSync

        public static OrdersRequestsObjectModel GetSync(String id)
        {
            var request = new RestRequest($"{RoutesManager.OrdersRequests}/{id}", Method.Get);

            // Blocking version of Get with the same path and the same 200 OK check.
            var response = JalvovikIOClient.Get().Execute<OrdersRequestsObjectModel>(request);
            if (response.StatusCode != HttpStatusCode.OK)
                throw new JalvovikIOExceptions(response.StatusCode, "Api Error", $"{response.StatusCode} - {response.Content} - {response.StatusDescription}");
            return response.Data;
        }

        public static OrdersRequestsObjectModel TryGetSync(String id)
        {
            try
            {
                return Helper.GetSync(id);
            }
            catch (Exception)
            {
                return null;
            }
        }
        #endregion


        #region Update

        public static async Task<String> Update(String id, OrdersRequestsObjectModel ExpectantOrderRowObjectModel)
        {
            // PUT to the item route with the model as the JSON body.
            var request = new RestRequest($"{RoutesManager.OrdersRequests}/{id}", Method.Put);
            request.AddJsonBody(ExpectantOrderRowObjectModel);

            var response = await JalvovikIOClient.Get().ExecuteAsync<bool>(request);
            if (response.StatusCode != HttpStatusCode.OK)
                throw new JalvovikIOExceptions(response.StatusCode, "Api Error", $"{response.StatusCode} - {response.Content} - {response.StatusDescription}");
            // Returns the raw response text, not the deserialized bool, so callers receive the
            // server's body as a string.
            return response.Content;
        }


        public static async Task<String> TryUpdate(String id, OrdersRequestsObjectModel ExpectantOrderRowObjectModel)
        {
            try
            {
                // On any exception the caller gets null instead of the response text.
                return await Helper.Update(id, ExpectantOrderRowObjectModel);
            }
            catch (Exception)
            {
                return null;
            }
        }
        #endregion


        #region ManageLock

        public static async Task<bool> TryManageLock(String id, bool isLock)
        {
            try
            {
                // Any exception from ManageLock becomes false; on success ManageLock returns true.
                return await Helper.ManageLock(id, isLock);
            }
            catch (Exception)
            {
                return false;
            }
        }


        public static async Task<bool> ManageLock(String id, bool isLock)
        {
            // The flag chooses the path segment: ManageLock("42", true) posts to
            // OrdersRequests/lock/42, and false posts to OrdersRequests/unlock/42.
            String lockMode = isLock ? "lock" : "unlock";
            var request = new RestRequest($"{RoutesManager.OrdersRequests}/{lockMode}/{id}", Method.Post);

            var response = await JalvovikIOClient.Get().ExecuteAsync<bool>(request);
            // Both 200 OK and 201 Created count as success here, while most other calls in this
            // class accept only 200.
            if (response.StatusCode != HttpStatusCode.OK && response.StatusCode != HttpStatusCode.Created)
                throw new JalvovikIOExceptions(response.StatusCode, "Api Error", $"{response.StatusCode} - {response.Content} - {response.StatusDescription}");
            return true;
        }
        #endregion


        #region UpdateMany

        public static async Task<bool> TryUpdateMany(List<SheetOrderRow> sheetOrderRows)
        {
            try
            {
                return await Helper.UpdateMany(sheetOrderRows);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// This overload takes a list of Box values; the compiler picks between the two
        /// TryUpdateMany overloads by the list's element type.
        /// </summary>
        public static async Task<bool> TryUpdateMany(List<Box> sheetOrderRows)
        {
            try
            {
                return await Helper.UpdateMany(sheetOrderRows);
            }
            catch (Exception)
            {
                return false;
            }
        }


        public static async Task<bool> UpdateMany(List<SheetOrderRow> sheetOrderRows)
        {
            // Both UpdateMany overloads PUT the entire list to the base route in a single request.
            var request = new RestRequest($"{RoutesManager.OrdersRequests}", Method.Put);
            request.AddJsonBody(sheetOrderRows);

            var response = await JalvovikIOClient.Get().ExecuteAsync<bool>(request);
            if (response.StatusCode != HttpStatusCode.OK)
                throw new JalvovikIOExceptions(response.StatusCode, "Api Error", $"{response.StatusCode} - {response.Content} - {response.StatusDescription}");
            // Any non-OK status has already thrown above, so this comparison yields true whenever
            // the method returns.
            return response.StatusCode == HttpStatusCode.OK;
        }

        public static async Task<bool> UpdateMany(List<Box> boxes)
        {
            var request = new RestRequest($"{RoutesManager.OrdersRequests}", Method.Put);
            request.AddJsonBody(boxes);

            var response = await JalvovikIOClient.Get().ExecuteAsync<bool>(request);
            if (response.StatusCode != HttpStatusCode.OK)
                throw new JalvovikIOExceptions(response.StatusCode, "Api Error", $"{response.StatusCode} - {response.Content} - {response.StatusDescription}");
            return response.StatusCode == HttpStatusCode.OK;
        }
        #endregion


        #region Delete

        public static async Task<bool> Delete(OrdersRequestsObjectModel objectModel)
        {
            // The path uses objectModel._id, so a null objectModel throws NullReferenceException
            // here before any request is sent.
            var request = new RestRequest($"{RoutesManager.OrdersRequests}/{objectModel._id}", Method.Delete);
            // Besides the id in the path, the request body carries the model wrapped in a
            // MongoObjectModel.
            request.AddJsonBody(new MongoObjectModel<OrdersRequestsObjectModel>(objectModel));

            var response = await JalvovikIOClient.Get().ExecuteAsync<bool>(request);
            if (response.StatusCode != HttpStatusCode.OK)
                throw new JalvovikIOExceptions(response.StatusCode, "Api Error", $"{response.StatusCode} - {response.Content} - {response.StatusDescription}");
            return true;
        }


        public static async Task<bool?> TryDelete(OrdersRequestsObjectModel objectModel)
        {
            try
            {
                // Returns true on success and null on any exception; it never returns false,
                // because Delete either returns true or throws.
                return await Delete(objectModel);
            }
            catch (Exception)
            {
                return null;
            }
        }
        #endregion


        #region Accept

        public static async Task<bool> Accept(String id)
        {
            // Posts to the accept subroute with no body, for example OrdersRequests/accept/42 for
            // the id "42".
            var request = new RestRequest($"{RoutesManager.OrdersRequests}/accept/{id}", Method.Post);

            var response = await JalvovikIOClient.Get().ExecuteAsync<bool>(request);
            // Like ManageLock, this accepts 200 OK or 201 Created.
            if (response.StatusCode != HttpStatusCode.OK && response.StatusCode != HttpStatusCode.Created)
                throw new JalvovikIOExceptions(response.StatusCode, "Api Error", $"{response.StatusCode} - {response.Content} - {response.StatusDescription}");
            return true;
        }



        public static async Task<bool?> TryAccept(String id)
        {
            try
            {
                // The nullable result is true on success and null on failure, the same pattern as
                // TryDelete.
                return await Accept(id);
            }
            catch (Exception)
            {
                return null;
            }
        }
        #endregion
    }
}
