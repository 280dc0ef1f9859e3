-- Stand-in for the resident-society API server's database (the server behind InitData.URL):
-- the tables and vw_* views the MyResident app's SQL and the REST calls read, on SQLite.
-- Dates are text 'yyyy-MM-dd HH:mm:ss'; bools are 0/1; totals, pending amounts and counts are
-- computed here from rows, never stored. Views give no NULL where the app's model is not nullable.

create table flats(blockid integer primary key, category text not null default 'Flat',
  rowno text not null default '', blockno text not null, firstname text not null default '',
  secondname text not null default '', active integer not null default 1);
create table usertypes(id integer primary key, name text not null);
create table membermst(memberid integer primary key, blockid integer not null references flats,
  membername text not null, membertype text not null default 'Owner', contactno text not null default '',
  alternateno text not null default '', whatsappcountry integer not null default 91,
  whatsappno text not null default '', email text not null default '', active integer not null default 1,
  usertype integer not null default 1, otp text not null default '');
create table submember(subid integer primary key, memberid integer not null, membername text not null,
  gender text not null default '', relation text not null default '', occupation text not null default 'None',
  bloodgroup text not null default 'None', birthdate text, occupdetails text not null default '',
  votersrno integer not null default 0, voterid text not null default '', updateby integer, updateon text);
create table votingdata(id integer primary key, subid integer not null, votersrno integer,
  generateby integer, generateon text not null default (datetime('now','localtime')));
create table sharefund(id integer primary key, blockid integer not null, recno text not null,
  recddate text not null, sharefund real not null);
create table YearMaintenance(yearfromto text primary key, amount real not null, tenantcharge real not null default 0);
create table maintreceipts(recid integer primary key, blockid integer not null, yearfromto text not null,
  recno text not null default '', recdate text not null, rectype text not null default 'CA',
  amount real not null default 0, bankname text not null default '', recdby integer not null default 0);
create table tenantcharges(id integer primary key, memberid integer not null, yearfromto text not null,
  amount real not null, unique(memberid, yearfromto));
create table tenantreceipts(id integer primary key, charge_id integer not null, recdate text not null,
  recno text not null default '', amount real not null default 0, rectype text not null default 'CA',
  bankname text not null default '', recdby integer not null default 0);
create table events(id integer primary key, eventname text not null, shortdetails text not null default '',
  alias text not null, usertype integer not null default 0, eventsid integer not null default 0);
create table eventreceipts(id integer primary key, fundfor integer not null, memberid integer not null default 0,
  amount real not null default 0, recno integer not null default 0, persons integer not null default 0,
  persons_fast integer not null default 0, recdby integer not null default 0, recdfrom text not null default '',
  recdate text not null, recddate text not null);
create table eventexpenses(id integer primary key, fundfor integer not null, expdate text not null,
  payto text not null default '', remarks text not null default '', amount real not null default 0,
  paidby integer not null default 0);
create table Committee(id integer primary key, yearfromto text not null default '', memberid integer not null,
  description text not null default '');
create table complaint(id integer primary key, memberid integer not null, regdate text not null,
  compfor text not null default '', remarks text not null default '', note text not null default '',
  resolvedon text, resolvedby integer);
create table complainttypes(compfor text primary key);
create table reviewtypes(compfor text primary key);
create table review(id integer primary key, memberid integer not null, review_date text not null,
  review_type text not null default '', review text not null default '');
create table noticeboard(id integer primary key, noticedate text not null, onboard text not null, enddate text not null);
create table hallevents(events text primary key);
create table hallbooking(id integer primary key, memberid integer not null, event text not null default '',
  eventstart text not null, eventend text not null, bookingdate text not null, bookedby integer not null default 0,
  confirmby integer, confirmationdt text);
create table vehicletypes(vehicletype text primary key);
create table vehiclecompanies(company text primary key);
create table vehiclereasons(id integer primary key, reasonname text not null);
create table membervehicle(id integer primary key, memberid integer not null, vehiclename text not null default '',
  vehicleno text not null default '', vehicletype text not null default '', company text not null default '',
  tracktype text not null default 'IN', trackdatetime text not null default (datetime('now','localtime')),
  persons integer not null default 0, move_reason text not null default '', updateby integer not null default 0,
  updateon text not null default (datetime('now','localtime')));
create table vehicletrips(id integer primary key, vehicleid integer not null, tracktype text not null,
  trackdatetime text not null, persons integer not null default 0, move_reason text not null default '');
create table mobilelogin(memberid integer not null, devicetoken text not null default '', devicename text not null default '',
  lastlogin_dt text not null, primary key(memberid, devicetoken));
create table switches(name text primary key, enabled integer not null default 1);
-- The app store's published versions, which the store lookup (App's update check) reads.
create table storeapps(bundleid text primary key, version text not null);

-- A vehicle's movement time changes when its tracktype does (TripEntry's updates set only tracktype),
-- and each movement is logged for the trip counts.
create trigger trg_vehicle_track after update of tracktype on membervehicle
when new.tracktype is not old.tracktype begin
  update membervehicle set trackdatetime = datetime('now','localtime') where id = new.id;
  insert into vehicletrips(vehicleid, tracktype, trackdatetime, persons, move_reason)
    values (new.id, new.tracktype, datetime('now','localtime'), new.persons, new.move_reason);
end;
-- A tenant gets the tenant charge of every period; a new period charges every active tenant.
create trigger trg_tenant_in after insert on membermst when new.membertype = 'Tenant' and new.active = 1 begin
  insert or ignore into tenantcharges(memberid, yearfromto, amount)
    select new.memberid, yearfromto, tenantcharge from YearMaintenance where tenantcharge > 0;
end;
create trigger trg_tenant_type after update of membertype on membermst when new.membertype = 'Tenant' begin
  insert or ignore into tenantcharges(memberid, yearfromto, amount)
    select new.memberid, yearfromto, tenantcharge from YearMaintenance where tenantcharge > 0;
end;
create trigger trg_period_in after insert on YearMaintenance when new.tenantcharge > 0 begin
  insert or ignore into tenantcharges(memberid, yearfromto, amount)
    select memberid, new.yearfromto, new.tenantcharge from membermst where membertype = 'Tenant' and active = 1;
end;

create view vw_blockmaster as
select f.blockid as blockid, f.category as Category, f.rowno as RowNo, f.blockno as BlockNo,
  f.firstname as FirstName, f.secondname as SecondName, f.active as Active,
  coalesce((select m.contactno from membermst m where m.blockid = f.blockid and m.membertype = 'Owner'
            order by m.active desc, m.memberid limit 1), '') as contactno,
  (select count(*) from membermst m where m.blockid = f.blockid and m.membertype = 'Tenant' and m.active = 1) as tenantcount
from flats f;

create view vw_membermst as
select m.memberid, m.blockid, f.blockno, m.membername, m.membertype, m.contactno, m.alternateno,
  (select count(*) from submember s where s.memberid = m.memberid) as persons, m.active, m.usertype
from membermst m join flats f on f.blockid = m.blockid;

create view vw_phonebook as
select m.memberid, m.blockid, f.blockno, m.membername, m.membertype, m.contactno, m.alternateno,
  case when m.whatsappno = '' then '' else m.whatsappcountry || m.whatsappno end as whatsappno, m.active
from membermst m join flats f on f.blockid = m.blockid;

create view vw_population as
select s.subid, m.memberid, m.blockid, f.blockno, s.membername
from submember s join membermst m on m.memberid = s.memberid join flats f on f.blockid = m.blockid
where m.active = 1;

create view vw_list_usertypes as select id as ID, name as mField from usertypes order by id;

create view vw_Committee as
select c.id, coalesce(nullif(c.yearfromto, ''), (select max(yearfromto) from YearMaintenance), '') as yearfromto,
  c.memberid, c.description, coalesce(f.blockno, '') as blockno, coalesce(m.membername, '') as membername,
  coalesce(m.contactno, '') as contactno
from Committee c left join membermst m on m.memberid = c.memberid left join flats f on f.blockid = m.blockid;

create view vw_complaint as
select c.id as ID, c.memberid as MemberID, coalesce(f.blockno, '') as BlockNo, c.regdate as RegDate,
  c.compfor as CompFor,
  case when c.resolvedon is null then '' else 'Resolved ' || substr(c.resolvedon, 1, 10) end as CompStatus,
  c.remarks as Remarks, c.note as Note
from complaint c left join membermst m on m.memberid = c.memberid left join flats f on f.blockid = m.blockid;

create view vw_list_complaintype as select compfor as Compfor from complainttypes order by compfor;
create view vw_list_events as select events as Events from hallevents order by events;

create view vw_HallBooking as
select h.id as ID, h.memberid as MemberID, coalesce(m.membername, '') as MemberName,
  coalesce(m.contactno, '') as contactno, h.event as Event, coalesce(f.blockno, '') as BlockNo,
  h.bookingdate as BookingDate, h.eventstart as EventStart, h.eventend as EventEnd,
  case when h.confirmby is null then 'Blocked' else 'Confirm' end as BookingStatus,
  coalesce(c.membername, '') as confirmby_name, coalesce(h.confirmationdt, h.bookingdate) as confirmationdt
from hallbooking h left join membermst m on m.memberid = h.memberid
  left join flats f on f.blockid = m.blockid left join membermst c on c.memberid = h.confirmby;

create view vw_VehicleTrackingReasons as select id, reasonname from vehiclereasons;

-- Maintenance: every period's amount is due from every active flat.
create view vw_MaintenanceSummary as
select f.blockid, f.blockno,
  (select coalesce(sum(amount), 0) from YearMaintenance) as TotalMaintenance,
  (select coalesce(sum(r.amount), 0) from maintreceipts r where r.blockid = f.blockid) as TotalReceived
from flats f;

create view vw_List_MaintenanceReceipt as
select r.recid, r.recno, r.recdate, f.blockno, r.yearfromto, f.firstname as firstName, r.rectype, r.bankname,
  r.amount as Amount, r.blockid, r.recdby
from maintreceipts r join flats f on f.blockid = r.blockid;

create view vw_list_pendingmaintenanceyearwise as
select * from (
  select f.blockid, f.blockno, f.firstname, y.yearfromto,
    y.amount - (select coalesce(sum(r.amount), 0) from maintreceipts r
                where r.blockid = f.blockid and r.yearfromto = y.yearfromto) as pendingamount
  from flats f cross join YearMaintenance y where f.active = 1)
where pendingamount > 0;

create view vw_tenant_charges as
select c.id, c.memberid, f.blockno, m.membername, c.amount as yearamount,
  (select coalesce(sum(r.amount), 0) from tenantreceipts r where r.charge_id = c.id) as recdamount, c.yearfromto
from tenantcharges c join membermst m on m.memberid = c.memberid join flats f on f.blockid = m.blockid;

create view vw_tenant_receipts as
select r.id, r.charge_id, r.recdate, r.recno, r.amount, r.rectype, r.bankname, f.rowno, c.memberid,
  f.blockno, m.membername, c.yearfromto
from tenantreceipts r join tenantcharges c on c.id = r.charge_id
  join membermst m on m.memberid = c.memberid join flats f on f.blockid = m.blockid;

create view vw_list_yearwisemaintenance as
select y.yearfromto, 0 as rowtype, 'Maintenance Receipts ' || y.yearfromto as shortdetail,
  (select coalesce(sum(amount), 0) from maintreceipts r where r.yearfromto = y.yearfromto) as amount
from YearMaintenance y
union all
select y.yearfromto, 1, 'Pending Maintenance ' || y.yearfromto,
  (select coalesce(sum(pendingamount), 0) from vw_list_pendingmaintenanceyearwise p where p.yearfromto = y.yearfromto)
from YearMaintenance y
union all
select y.yearfromto, 10, 'Tenant Receipts ' || y.yearfromto,
  (select coalesce(sum(amount), 0) from vw_tenant_receipts t where t.yearfromto = y.yearfromto)
from YearMaintenance y
union all
select y.yearfromto, 11, 'Pending Tenant Charges ' || y.yearfromto,
  (select coalesce(sum(yearamount - recdamount), 0) from vw_tenant_charges t
   where t.yearfromto = y.yearfromto and yearamount > recdamount)
from YearMaintenance y;

-- Festival funds: receipts of collection pages (ids 1-10) and expenses of expense pages (11-20);
-- funcname is the page's alias, which the app matches with "funcname like 'alias%'".
create view vw_function_receipt as
select r.id, r.memberid, coalesce(f.rowno, '') as rowno, coalesce(f.blockno, '') as blockno,
  case when r.memberid = 0 then r.recdfrom else coalesce(m.membername, '') end as membername,
  coalesce(m.contactno, '') as contactno, r.amount, r.recddate, r.recdate,
  case when r.memberid = 0 then 'Others' else coalesce(m.membertype, '') end as membertype,
  r.persons, r.persons_fast, r.recno, r.recdfrom, e.alias as funcname, coalesce(f.blockid, 0) as blockid, r.fundfor
from eventreceipts r join events e on e.id = r.fundfor
  left join membermst m on m.memberid = r.memberid and r.memberid <> 0 left join flats f on f.blockid = m.blockid;

create view vw_events_expense as
select x.id, x.expdate, x.payto, x.remarks, x.amount, x.paidby, e.alias as funcname, x.fundfor
from eventexpenses x join events e on e.id = x.fundfor;

create view vw_list_dharmikevents as
select e.id, e.eventname, e.shortdetails, e.alias,
  (select coalesce(sum(amount), 0) from vw_function_receipt r where r.funcname = e.alias) as netamount,
  e.usertype, e.eventsid,
  (select coalesce(sum(amount), 0) from vw_events_expense x where x.funcname = e.alias) as netexpense
from events e order by e.id;

create view vw_festival_summary as
select funcname, membertype as description, sum(persons) as person, sum(persons_fast) as persons_fast,
  sum(amount) as totalincome, count(*) as receipts
from vw_function_receipt group by funcname, membertype
union all
select funcname, 'Total', sum(persons), sum(persons_fast), sum(amount), count(*)
from vw_function_receipt group by funcname;

create view vw_events_rowanalysis as
select e.alias as funcname, f.rowno, 'Flats' as description, count(*) as value
from events e cross join flats f where e.id <= 10 and f.active = 1 group by e.alias, f.rowno
union all
select funcname, rowno, 'Receipts', count(*) from vw_function_receipt where memberid <> 0 group by funcname, rowno
union all
select funcname, rowno, 'Amount', sum(amount) from vw_function_receipt where memberid <> 0 group by funcname, rowno
union all
select funcname, rowno, 'Persons', sum(persons) from vw_function_receipt where memberid <> 0 group by funcname, rowno;

create view vw_summary as
select 'Flats' as description, (select count(*) from flats where active = 1) as value
union all select 'Members', (select count(*) from membermst where active = 1)
union all select 'Owners', (select count(*) from membermst where active = 1 and membertype = 'Owner')
union all select 'Tenants', (select count(*) from membermst where active = 1 and membertype = 'Tenant')
union all select 'Residents', (select count(*) from vw_population)
union all select 'Vehicles', (select count(*) from membervehicle)
union all select 'Vehicles out', (select count(*) from membervehicle where tracktype = 'OUT')
union all select 'Open complaints', (select count(*) from complaint where resolvedon is null)
union all select 'Pending maintenance', (select coalesce(sum(pendingamount), 0) from vw_list_pendingmaintenanceyearwise)
union all select 'Mobile users', (select count(distinct memberid) from mobilelogin);

-- What Login, login and login/GetMemberInfo reply with (the app's JData).
create view vw_jdata as
select m.memberid as MemberID, m.blockid as BlockID, m.membername as MemberName, m.contactno as ContactNo,
  m.alternateno, m.usertype, m.otp, coalesce(s.TotalMaintenance - s.TotalReceived, 0) as PendingAmount,
  (select coalesce(max(enabled), 0) from switches where name = 'hallbooking') as hallbooking,
  (select coalesce(max(enabled), 0) from switches where name = 'maintenance') as maintenance,
  (select coalesce(max(enabled), 0) from switches where name = 'complaint') as complaint,
  (select coalesce(max(enabled), 0) from switches where name = 'addvehicle') as addvehicle, m.active
from membermst m left join vw_MaintenanceSummary s on s.blockid = m.blockid;
