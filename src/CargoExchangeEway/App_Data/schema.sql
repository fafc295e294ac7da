-- The service's database (cargoexchangedb): schema CORER, on the search path, since the SQL names CORER.CT_EWB_EDI
-- and plain ct_ewb_edi alike.
CREATE SCHEMA corer;
ALTER DATABASE cargoexchangedb SET search_path TO corer, public;
SET search_path TO corer, public;

-- GSTINs of the company; AUTO_EXTEND '1' marks those whose bills the daily jobs extend.
CREATE TABLE cm_gstin (
    gstin          VARCHAR(15) PRIMARY KEY,
    gstin_name     VARCHAR(100),
    division_code  VARCHAR(10),
    auto_extend    VARCHAR(1)
);

-- E-way bills; the _HIS tables hold earlier versions, with the same columns in the same order.
CREATE TABLE ct_ewb_edi (
    div_code          VARCHAR(10),
    branch_gstin      VARCHAR(15),
    ewb_no            VARCHAR(20),
    ewb_date          TIMESTAMP,
    ewb_valid_date    TIMESTAMP,
    ewb_generated_by  VARCHAR(15),
    inv_no            VARCHAR(30),
    inv_date          TIMESTAMP,
    rej_status        VARCHAR(20),
    aud_date          TIMESTAMP,
    upd_user          VARCHAR(20),
    upd_date          TIMESTAMP,
    upd_branch        VARCHAR(20),
    ewb_extend_loc    VARCHAR(20),
    total_inv_value   VARCHAR(20),
    sgst_value        VARCHAR(20),
    cgst_value        VARCHAR(20),
    igst_value        VARCHAR(20),
    base_value        VARCHAR(20)
);
CREATE TABLE ct_ewb_edi_his (LIKE ct_ewb_edi);

-- One row for every item of a bill.
CREATE TABLE ct_ewb_edi_dtl (
    ewb_no            VARCHAR(20),
    ewb_date          TIMESTAMP,
    cnor_gstin        VARCHAR(15),
    from_place        VARCHAR(100),
    from_state        VARCHAR(10),
    from_pincode      VARCHAR(10),
    cnee_gstin        VARCHAR(15),
    to_place          VARCHAR(100),
    to_state          VARCHAR(10),
    to_pincode        VARCHAR(10),
    inv_no            VARCHAR(30),
    inv_date          TIMESTAMP,
    inv_value         VARCHAR(20),
    trans_gstin       VARCHAR(15),
    act_dist          VARCHAR(10),
    aud_date          TIMESTAMP,
    item_hsn_code     VARCHAR(10),
    item_qty          VARCHAR(20),
    vehicle_no        VARCHAR(20),
    vehicle_upd_date  TIMESTAMP,
    upd_mode          VARCHAR(10),
    tax_value         VARCHAR(20),
    igst              VARCHAR(10),
    sgst              VARCHAR(10),
    cgst              VARCHAR(10),
    cess              VARCHAR(10),
    product_name      VARCHAR(200),
    from_address      VARCHAR(300),
    from_cust_name    VARCHAR(200),
    to_address        VARCHAR(300),
    to_cust_name      VARCHAR(200)
);
CREATE TABLE ct_ewb_edi_dtl_his (LIKE ct_ewb_edi_dtl);

-- Bills waiting for the system to extend them (UPD_DATE empty until it has tried).
CREATE TABLE ct_extend_ewb_sys (
    status          VARCHAR(20),
    ewb_gstin       VARCHAR(15),
    ewb_no          VARCHAR(20),
    ewb_date        TIMESTAMP,
    branch_code     VARCHAR(10),
    from_location   VARCHAR(100),
    from_state      VARCHAR(50),
    from_state_code INTEGER,
    lorry_regis_no  VARCHAR(20),
    to_branch       VARCHAR(10),
    km              INTEGER,
    ewb_valid_date  TIMESTAMP,
    typ             VARCHAR(10),
    door_dly        VARCHAR(1),
    cns_no          VARCHAR(20),
    status_message  VARCHAR(500),
    from_pincode    VARCHAR(10),
    address         VARCHAR(200),
    upd_date        TIMESTAMP
);

CREATE TABLE ct_cx_exception (
    ewb_no          VARCHAR(20),
    api_name        VARCHAR(50),
    exception_name  VARCHAR(500),
    aud_date        TIMESTAMP
);

-- Shipments, challans, arrivals, branches, customers and GPS positions that GetCNSDetails joins.
CREATE TABLE ct_cns (
    cns_no VARCHAR(20), branch_branch_code VARCHAR(10), cns_date DATE, cfm_flag VARCHAR(1),
    customer_branch_branch_code VARCHAR(10), branch_branch_code_must VARCHAR(10), customer_cust_code VARCHAR(20)
);
CREATE TABLE ct_clndtl (
    cns_cns_no VARCHAR(20), cns_branch_branch_code VARCHAR(10), cns_cns_date DATE,
    cln_challan_no VARCHAR(20), cln_branch_branch_code VARCHAR(10), cln_challan_date DATE
);
CREATE TABLE ct_cln (
    challan_no VARCHAR(20), branch_branch_code VARCHAR(10), challan_date DATE, lorry_regis_no VARCHAR(20),
    arrival_date DATE, lhc_lhc_no VARCHAR(20), lhc_branch_branch_code VARCHAR(10), lhc_lhc_date DATE
);
CREATE TABLE ct_ioa (cns_cns_no VARCHAR(20), cns_branch_branch_code VARCHAR(10), cns_cns_date DATE, ioa_date DATE);
CREATE TABLE ct_mr (cns_cns_no VARCHAR(20), cns_branch_branch_code VARCHAR(10), cns_cns_date DATE, arrival_date DATE);
CREATE TABLE ct_unldtl (
    cns_cns_no VARCHAR(20), cns_branch_branch_code VARCHAR(10), cns_cns_date DATE, arrival_date DATE, branch_branch_code VARCHAR(10)
);
CREATE TABLE ct_gps_edi (
    regis_no VARCHAR(20), latitude NUMERIC, longitude NUMERIC, track_date TIMESTAMP, location VARCHAR(100), source_stn VARCHAR(100)
);
CREATE TABLE ct_lhc_gps (lhc_no VARCHAR(20), branch_code VARCHAR(10), lhc_date DATE, gps_no VARCHAR(20));
CREATE TABLE cm_device_master (device_id VARCHAR(20), device_mobile_no VARCHAR(20));
CREATE TABLE cm_branch_tlog (branch_code VARCHAR(10), city VARCHAR(100));
CREATE TABLE cm_branch_misc_tlog (branch_code VARCHAR(10), latitude NUMERIC, longitude NUMERIC);
CREATE TABLE cm_cust (
    pan_no VARCHAR(10), from_latitude NUMERIC, from_longitude NUMERIC, branch_branch_code VARCHAR(10), cust_code VARCHAR(20)
);

-- Great-circle distance in km between two points given in degrees.
CREATE FUNCTION distancenew(lat1 DOUBLE PRECISION, lon1 DOUBLE PRECISION, lat2 DOUBLE PRECISION, lon2 DOUBLE PRECISION)
RETURNS DOUBLE PRECISION LANGUAGE sql IMMUTABLE AS $$
    SELECT 2 * 6371 * asin(sqrt(power(sin(radians(lat2 - lat1) / 2), 2)
        + cos(radians(lat1)) * cos(radians(lat2)) * power(sin(radians(lon2 - lon1) / 2), 2)))
$$;
